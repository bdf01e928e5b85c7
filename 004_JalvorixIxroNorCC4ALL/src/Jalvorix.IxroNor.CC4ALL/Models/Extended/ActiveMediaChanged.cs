/*
 * Sealed record of one active media item: scenario and session ids, tenant, media type, caller,
 * queue, agent, status, priority and the operation that changed it.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    [LogFilterEnabled]
    public sealed class ActiveMediaChanged
    {
        [LogAttribute]
        public string? ScenarioId { get; set; }

        [LogAttribute]
        public string? SessionId { get; set; }

        public Guid TenantId { get; set; }

        [LogAttribute]
        public MediaType MediaType { get; set; }

        [LogAttribute]
        public string? CallerName { get; set; }

        [LogAttribute]
        public string? CallerPhone { get; set; }

        [LogAttribute]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// A string here, unlike the int QueueRef on CallSession, so comparing the two needs a
        /// conversion.
        /// </summary>
        public string? QueueRef { get; set; }

        public string? QueueName { get; set; }

        [LogAttribute]
        public string? Agent { get; set; }

        public string? AgentUpn { get; set; }
        public string? AssignedTo { get; set; }
        public QueueMediaStatusType Status { get; set; }

        /// <summary>
        /// A MediaOperation enum, while the wrapping ActiveMediaChangeNotification has its own
        /// string ChangeType; the two are set independently.
        /// </summary>
        [LogAttribute]
        public MediaOperation ChangeType { get; set; }

        public int QueuePriority { get; set; }
        public bool IsSupervised { get; set; }
    }
}
