/*
 * Pairs an optional Stopwatch with a flag that marks whether tracking has finished.
 */
using System.Diagnostics;

namespace Jalvorix.IxroNor.Agent.Services
{
    public class WorkflowTrackerInfo
    {
        public Stopwatch? Timer { get; set; }
        public bool Finished { get; set; }
    }
}
