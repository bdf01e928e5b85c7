/*
 * Settings for one call center: time zone, auto-answer, paired ok and warning second limits for
 * queue, hang-up and wrap-up, and two incident rules; unset flags and limits are false or zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class CallCenter : EntityBase
    {
        public string? TimeZone { get; set; }
        public bool AutoAnswerCalls { get; set; } = false;
        public int QueueOkSeconds { get; set; } = 0;
        public int QueueWarningSeconds { get; set; } = 0;
        public int HangUpOkSeconds { get; set; }
        public int HangUpWarningSeconds { get; set; }
        public int WrapUpOkSeconds { get; set; }
        public int WrapUpWarningSeconds { get; set; }
        public bool MandatoryIssue { get; set; } = false;
        public bool AllowIncidentWithoutCall { get; set; } = false;
    }
}
