/*
 * Extends the shared paging settings with interaction history criteria: agent, queue and
 * supervised-or-operated queue ids as string arrays, integer types, two plain flags, and nullable
 * flags whose null stays distinct from false.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public sealed class InteractionHistoryFilter : PagingFilter
    {
        public string[] AgentIds { get; set; }

        public bool IsMyQueuesSearch { get; set; }

        public bool IsQueueFilterApplied { get; set; }

        public string[] QueueIds { get; set; }

        public string[] SupervisedOrOperatedQueueIds { get; set; }

        public int[] Types { get; set; }

        public bool? IsCallback { get; set; }

        public bool? IsHandled { get; set; }

        public bool? IsInbound { get; set; }

        public bool? IsOutbound { get; set; }

        public bool? IsTransferred { get; set; }

        public bool? IsMissed { get; set; }

        public bool? ShowMyInteractions { get; set; }
    }
}
