/*
 * Holds one call session as a plain object that implements ICallSession, with only auto-properties
 * and no logic. System.Text.Json reads the properties tagged with JsonPropertyName from the
 * upper-case SIP keys of the payload, and the rest by property name unless serializer options say
 * otherwise. Several values appear twice, once as an enum and once as a string: conference action,
 * monitor type, media type, status and action history. Single SIP and reference fields sit beside
 * list forms of the same data.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class CallSession : ICallSession
    {
        public int QueueRef { get; set; }
        public int AgentRef { get; set; }

        /// <summary>
        /// Read and written under the key PrimaryAgentSIP, so renaming the C# property leaves the
        /// JSON key unchanged while editing this attribute changes it.
        /// </summary>
        [JsonPropertyName("PrimaryAgentSIP")]
        [LogAttribute]
        public string PrimaryAgentSip { get; set; }

        [LogAttribute]
        public string CallerUri { get; set; }

        [LogAttribute]
        public string CallerName { get; set; }

        [LogAttribute]
        public string AgentName { get; set; }

        public string QueueName { get; set; }
        public string Skill { get; set; }

        [LogAttribute]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// ConferenceAction and ConferenceActionAsString are separate auto-properties, so setting
        /// one leaves the other as it was and the two can disagree.
        /// </summary>
        public ConferenceStatusAction ConferenceAction { get; set; }

        [LogAttribute]
        public string ConferenceActionAsString { get; set; }

        [LogAttribute]
        public string ConversationKey { get; set; }

        public string ConferenceUri { get; set; }
        public string TrustedEndPoint { get; set; }
        public MonitorType MonitorType { get; set; }
        public string MonitorTypeAsString { get; set; }

        [JsonPropertyName("ActiveSupervisorSIP")]
        public string ActiveSupervisorSip { get; set; }
        public MediaType MediaType { get; set; }
        public string MediaTypeAsString { get; set; }
        /// <summary>
        /// SupervisorRef holds one reference and SupervisorRefList holds several; the list has no
        /// initializer, so it stays null until it is assigned or deserialized.
        /// </summary>
        public int SupervisorRef { get; set; }
        public List<int> SupervisorRefList { get; set; }

        [JsonPropertyName("SecondaryAgentSIP")]
        public string SecondaryAgentSip { get; set; }
        public bool IsOperatorCall { get; set; }
        public bool IsOutboundCall { get; set; }
        public HandlingStatus Status { get; set; }
        public string StatusAsString { get; set; }

        [JsonPropertyName("SupervisorSIPList")]
        public List<string> SupervisorSipList { get; set; }

        [LogAttribute]
        public string PrimaryAgentName { get; set; }

        [LogAttribute]
        public string SecondaryAgentName { get; set; }

        public string ActiveSupervisorName { get; set; }

        [LogAttribute]
        public string SessionId { get; set; }

        [JsonPropertyName("TransferSourceSIP")]
        [LogAttribute]
        public string TransferSourceSip { get; set; }
        public string TransferTargetUri { get; set; }

        [LogAttribute]
        public DateTime CallStartDate { get; set; }
        public DateTime MessageDate { get; set; }
        public string LineUri { get; set; }

        [JsonPropertyName("CallerSIP")]
        public string CallerSip { get; set; }
        public bool IsCampaignCall { get; set; }
        public bool IsTeamsCampaignOutboundCall { get; set; }
        public bool IsTransferedToExternal { get; set; }
        public bool IsWarmTransferInProgress { get; set; }
        public bool IsCallerOnHold { get; set; }
        public bool QueueWarmTransferCommitedForQueue { get; set; }
        /// <summary>
        /// ActionHistory and ActionHistoryAsString are independent arrays, and nothing here keeps
        /// their lengths or order aligned.
        /// </summary>
        public ConferenceStatusAction[] ActionHistory { get; set; }

        [LogAttribute]
        public string[] ActionHistoryAsString { get; set; }
        public string OwnerKey { get; set; }
        public string[] AllRelatedTargets { get; set; }
        public Dictionary<string, string> UrlExecuter { get; set; }
    }
}
