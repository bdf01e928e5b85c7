/*
 * Defines the envelope of a waiting-media change notification and the WaitingMediaChanged payload
 * it carries. Neither class sets JsonPropertyName, so the serializer's naming policy decides the
 * keys. Log attributes tag selected properties with LogEventLevel.Information, and the remaining
 * properties carry no tag.
 */
using Serilog.Events;
using System;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;


namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    [LogFilterEnabled]
    public class WaitingMediaChangeNotification
    {
        /// <summary>
        /// A free-form string, while the nested payload carries its own ChangeType as the
        /// MediaOperation enum.
        /// </summary>
        [Log(LogEventLevel.Information)]
        public string? ChangeType { get; set; }

        [Log(LogEventLevel.Information)]
        public WaitingMediaChanged? WaitingMedia { get; set; }
    }

    [LogFilterEnabled]
    public class WaitingMediaChanged
    {
        [Log(LogEventLevel.Information)]
        public string? SessionId { get; set; }

        /// <summary>
        /// Enum-typed, unlike the string ChangeType on the envelope.
        /// </summary>
        [Log(LogEventLevel.Information)]
        public MediaOperation ChangeType { get; set; }

        /// <summary>
        /// Non-nullable, so when the value is absent it stays Guid.Empty.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Typed as an enum here, where WaitingMediaByAgentItem uses a nullable int.
        /// </summary>
        public MediaType MediaType { get; set; }

        public string? MediaTypeAsString { get; set; }

        [Log(LogEventLevel.Information)]
        public string? CallerName { get; set; }

        [Log(LogEventLevel.Information)]
        public string? CallerPhone { get; set; }

        public string? SourceDisplayName { get; set; }

        [Log(LogEventLevel.Information)]
        public string? StartDate { get; set; }

        public string? QueueRef { get; set; }

        public string? QueueName { get; set; }

        /// <summary>
        /// Non-nullable value types here and below default to zero or false when absent.
        /// </summary>
        public int QueuePriority { get; set; }

        public bool IsAssigned { get; set; }

        public bool IsCallPickupEnabled { get; set; }

        public QueueMediaStatusType Status { get; set; }

        public string? Agent { get; set; }

        [Log(LogEventLevel.Information)]
        public string? ScenarioId { get; set; }
    }
}
