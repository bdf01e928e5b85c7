namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

//
// Summary:
//     This enumeration defines the list of possible operations that generate this event.
//     These operations can be associated with eventType = Queue, eventType = User,
//     eventType = Interaction, eventType = OnHoldStatus, eventType = User,
//     eventType = OnHoldStatus, eventType = DynamicUrl, eventType = UserPermission,
//     eventType = SessionStatus, eventType = WaitingCall, eventType = AgentResource,
//     eventType = Voicemail, eventType = TranscriptionMessage, eventType = Messaging,
//     eventType = ConversationMessage, eventType = QueueEstimatedWaitingTimeUpdate
//     and eventType = UserTeamsPresence.
public enum EventOperationV2 : int
{
    /// <summary>
    /// Values run from 0 to 40 with no gaps. SignedOtherBrowser is 0 and so the default. Add new
    /// operations at the end so existing numbers do not change.
    /// </summary>
    SignedOtherBrowser = 0,
    MySocketConnected = 1,
    UserMembershipChanged = 2,
    UserMembershipRemoved = 3,
    UserPresenceChanged = 4,
    QueueChanged = 5,
    CallSessionStateChanged = 6,
    WaitingCallChanged = 7,
    ActiveCallChanged = 8,
    SupervisedActiveInteractionChanged = 9,
    OnHoldStatusChanged = 10,
    WrapUpStarted = 11,
    WrapUpStopped = 12,
    DynamicUrlsChanged = 13,
    UserPermisionChanged = 14,
    SupervisorAgentsUpdated = 15,
    InternalPresenceChanged = 16,
    VoicemailChanged = 17,
    WaitingVoicemailChanged = 18,
    VoicemailPickedUp = 19,
    VoicemailTranscriptionFinished = 20,
    TranscriptionMessage = 21,
    WaitingMessagingChanged = 22,
    ActiveMessagingChanged = 23,
    MessagingOffered = 24,
    MessagingAccepted = 25,
    MessagingSessionRemoved = 26,
    NewMessageArrivedInConversation = 27,
    QueueEstimatedWaitTimesUpdated = 28,
    PlayBusyTone = 29,
    UserTeamsClientChanged = 30,
    InteractionHistoryCustomerUpdated = 31,
    SupervisedAgentWorkloadChanged = 32,
    AgentWorkloadChanged = 33,
    SupervisedEmailConversationChanged = 34,
    AgentAnsweredAfterOfferingTimeout = 35,
    SupervisedAgentRefreshed = 36,
    /// <summary>
    /// Names are used as written, because serializing by name would put them on the wire.
    /// </summary>
    MyQueueContactsChanged = 37,
    WhatsAppMessageStatusUpdated = 38,
    WebchatCustomerClosed = 39,
    SupervisedAgentSignedOut = 40
}
