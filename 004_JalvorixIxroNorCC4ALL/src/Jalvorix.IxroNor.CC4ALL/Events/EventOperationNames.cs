/*
 * Public string constants read by reflection in SignalRClientV2: each value is registered as a hub
 * method name to listen for, and each field name is parsed into EventOperationV2 to pick a
 * handler. Renaming a field changes routing, and changing a value changes which server message is
 * received. Only CallSessionStateChanged, InternalPresenceChanged, WaitingCallChanged and
 * OnHoldStatusChanged do more than produce log entries.
 */
namespace Jalvorix.IxroNor.CC4All.Events;

/// <summary>
/// List of event operations that can be set from the server side
/// </summary>
public static class EventOperationNames
{
    public const string SignedOtherBrowser = "SignedOtherBrowser";
    /// <summary>
    /// The value differs from the name; SignalRClientV2 matches on the value and gives it its own
    /// listener, which resubscribes to the recorded rooms instead of routing the message.
    /// </summary>
    public const string SocketConnected = "MySocketConnected";
    public const string UserMembershipChanged = "UserMembershipChanged";
    public const string UserMembershipRemoved = "UserMembershipRemoved";
    public const string UserPresenceChanged = "UserPresenceChanged";
    public const string QueueChanged = "QueueChanged";
    /// <summary>
    /// The value starts with a lower-case letter, unlike the others; routing still works because
    /// the field name, not the value, is parsed into EventOperationV2.
    /// </summary>
    public const string CallSessionStateChanged = "callSessionStateChanged";
    /// <summary>
    /// Handled as waiting media: a removed change type marks the call terminated, and any other
    /// type marks it offering.
    /// </summary>
    public const string WaitingCallChanged = "WaitingCallChanged";
    public const string ActiveCallChanged = "ActiveCallChanged";
    public const string SupervisedActiveInteractionChanged = "SupervisedActiveInteractionChanged";
    /// <summary>
    /// Handled by building a partial session that carries an OnHold or Resumed action.
    /// </summary>
    public const string OnHoldStatusChanged = "OnHoldStatusChanged";
    public const string WrapUpStarted = "WrapUpStarted";
    public const string WrapUpStopped = "WrapUpStopped";
    public const string DynamicUrlsChanged = "DynamicUrlsChanged";
    public const string UserPermisionChanged = "UserPermisionChanged";
    public const string SupervisorAgentsUpdated = "SupervisorAgentsUpdated";
    public const string InternalPresenceChanged = "InternalPresenceChanged";
    public const string VoicemailChanged = "VoicemailChanged";
    public const string WaitingVoicemailChanged = "WaitingVoicemailChanged";
    public const string VoicemailPickedUp = "VoicemailPickedUp";
    public const string VoicemailTranscriptionFinished = "VoicemailTranscriptionFinished";
    public const string TranscriptionMessage = "TranscriptionMessage";
    public const string WaitingMessagingChanged = "WaitingMessagingChanged";
    public const string ActiveMessagingChanged = "ActiveMessagingChanged";
    public const string MessagingOffered = "MessagingOffered";
    public const string MessagingAccepted = "MessagingAccepted";
    public const string MessagingSessionRemoved = "MessagingSessionRemoved";
    public const string NewMessageArrivedInConversation = "NewMessageArrivedInConversation";
    public const string QueueEstimatedWaitTimesUpdated = "QueueEstimatedWaitTimesUpdated";
    public const string PlayBusyTone = "PlayBusyTone";
    public const string UserTeamsClientChanged = "UserTeamsClientChanged";
    public const string InteractionHistoryCustomerUpdated = "InteractionHistoryCustomerUpdated";
    public const string SupervisedAgentWorkloadChanged = "SupervisedAgentWorkloadChanged";
    public const string AgentWorkloadChanged = "AgentWorkloadChanged";
    public const string SupervisedEmailConversationChanged = "SupervisedEmailConversationChanged";
    public const string AgentAnsweredAfterOfferingTimeout = "AgentAnsweredAfterOfferingTimeout";
    public const string SupervisedAgentRefreshed = "SupervisedAgentRefreshed";
    public const string MyQueueContactsChanged = "MyQueueContactsChanged";
    public const string WhatsAppMessageStatusUpdated = "WhatsAppMessageStatusUpdated";
    public const string WebchatCustomerClosed = "WebchatCustomerClosed";
    public const string SupervisedAgentSignedOut = "SupervisedAgentSignedOut";
}
