/*
 * Holds an agent's whole-number call averages (queue, duration, wrap-up, total) and the longest
 * queue.
 */
namespace Jalvorix.IxroNor.Agent.Model
{
    public class AgentStatistic
    {
        public int AvgQueue { get; set; }
        public int AvgDuration { get; set; }
        public int AvgWrapUp { get; set; }
        public int AvgTotalDuration { get; set; }
        public int LongestQueue { get; set; }
    }
}
