/*
 * Notification operations numbered from 0 in declaration order, so UpdatedPresenceState is 0 and
 * StopWrapUp is 18; inserting a member renumbers every member after it.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum EventOperation
{
    UpdatedPresenceState = 0,
    ActiveMediaChange,
    CallAnsweredTooLate,
    CallSessionStateChanged,
    ContactsChanged,
    InternalPresenceChanged,
    OnHoldStatusChanged,
    OutboundCallError,
    OutboundEndpointsChange,
    QueueChangedNotification,
    NotifyQueueUserMembershipChange,
    NotifyQueueUserMembershipRemove,
    SupervisorAgentsUpdated,
    NotifyTabsChange,
    UserRightChange,
    VoicemailChanged,
    WaitingMediaChange,
    InitializeWrapUp,
    StopWrapUp
}
