/*
 * Holds one notification payload as a flat object bound to JSON through System.Text.Json. Each
 * property maps to a fixed camelCase name, so renaming a C# property leaves the wire format alone,
 * while editing a JsonPropertyName string changes which JSON field it reads and writes. Kinds,
 * statuses and directions arrive as raw integers and dates as text, so any interpretation happens
 * in the code that consumes the object.
 */
using Serilog.Events;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    /// <summary>
    /// The class carries LogFilterEnabled, and Id, SessionId and Name are the only properties here
    /// that also carry a Log attribute at Information level.
    /// </summary>
    [LogFilterEnabled]
    public class WaitingMediaChangeNotificationV2
    {
        [Log(LogEventLevel.Information)]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [Log(LogEventLevel.Information)]
        [JsonPropertyName("sessionId")]
        public string SessionId { get; set; }

        [Log(LogEventLevel.Information)]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("contactInformation")]
        public string ContactInformation { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Kept as an unparsed string, so the deserializer does not check its format; the same
        /// holds for VoicemailExpireDate.
        /// </summary>
        [JsonPropertyName("startDate")]
        public string StartDate { get; set; }

        /// <summary>
        /// Integer fields such as Type, ChangeType, Status, Direction and MonitoringType default to
        /// 0 when absent from the JSON, so a missing field cannot be told apart from a sent 0.
        /// </summary>
        [JsonPropertyName("type")]
        public int Type { get; set; }

        [JsonPropertyName("changeType")]
        public int ChangeType { get; set; }

        [JsonPropertyName("status")]
        public int Status { get; set; }

        [JsonPropertyName("queuePriority")]
        public int QueuePriority { get; set; }

        [JsonPropertyName("queueId")]
        public string QueueId { get; set; }

        [JsonPropertyName("queueName")]
        public string QueueName { get; set; }

        [JsonPropertyName("externalUrl")]
        public string ExternalUrl { get; set; }

        /// <summary>
        /// With System.Text.Json, each element typed as object deserializes as a JsonElement, so
        /// readers must inspect the element kind themselves rather than cast to a model type.
        /// </summary>
        [JsonPropertyName("skills")]
        public List<object> Skills { get; set; }

        [JsonPropertyName("firstAgentId")]
        public string FirstAgentId { get; set; }

        [JsonPropertyName("agentId")]
        public string AgentId { get; set; }

        [JsonPropertyName("agentName")]
        public string AgentName { get; set; }

        [JsonPropertyName("agentUpn")]
        public string AgentUpn { get; set; }

        /// <summary>
        /// Non-nullable booleans like this one stay false when the JSON omits them, so an absent
        /// flag reads the same as an explicit false.
        /// </summary>
        [JsonPropertyName("isLastMessageSeen")]
        public bool IsLastMessageSeen { get; set; }

        [JsonPropertyName("isLastMessageReplied")]
        public bool IsLastMessageReplied { get; set; }

        [JsonPropertyName("isOnHold")]
        public bool IsOnHold { get; set; }

        [JsonPropertyName("isMonitoringEnabled")]
        public bool IsMonitoringEnabled { get; set; }

        [JsonPropertyName("monitoringSupervisorId")]
        public string MonitoringSupervisorId { get; set; }

        [JsonPropertyName("isSupervised")]
        public bool IsSupervised { get; set; }

        [JsonPropertyName("isMonitoringStarted")]
        public bool IsMonitoringStarted { get; set; }

        [JsonPropertyName("supervisorName")]
        public string SupervisorName { get; set; }

        [JsonPropertyName("monitoringType")]
        public int MonitoringType { get; set; }

        [JsonPropertyName("voicemailFilePath")]
        public string VoicemailFilePath { get; set; }

        [JsonPropertyName("voicemailIsTranscriptionProcessed")]
        public bool VoicemailIsTranscriptionProcessed { get; set; }

        [JsonPropertyName("voicemailExpireDate")]
        public string VoicemailExpireDate { get; set; }

        [JsonPropertyName("entryPointEmail")]
        public string EntryPointEmail { get; set; }

        [JsonPropertyName("hasWrapUp")]
        public bool HasWrapUp { get; set; }

        [JsonPropertyName("direction")]
        public int Direction { get; set; }

        [JsonPropertyName("isEndedByAgent")]
        public bool IsEndedByAgent { get; set; }

        [JsonPropertyName("isIVRWarmTransfer")]
        public bool IsIVRWarmTransfer { get; set; }

        [JsonPropertyName("emailTransferInitiatorId")]
        public string EmailTransferInitiatorId { get; set; }

        [JsonPropertyName("activeVariableText")]
        public string ActiveVariableText { get; set; }

        [JsonPropertyName("offeringVariableText")]
        public string OfferingVariableText { get; set; }

        [JsonPropertyName("wasTransferred")]
        public bool WasTransferred { get; set; }

        [JsonPropertyName("isUnify")]
        public bool IsUnify { get; set; }

        [JsonPropertyName("isHandledByAiAgent")]
        public bool IsHandledByAiAgent { get; set; }

        [JsonPropertyName("isSkillBasedRoutingEnabled")]
        public bool IsSkillBasedRoutingEnabled { get; set; }
    }
}
