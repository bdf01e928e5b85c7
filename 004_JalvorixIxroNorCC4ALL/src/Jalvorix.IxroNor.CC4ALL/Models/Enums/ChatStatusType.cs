/*
 * Chat session states valued 0 to 15 in declaration order, from Incoming at 0 to Removed at 15.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum ChatStatusType
{
    Incoming,
    Ringing,
    Abondoned,
    Waiting,
    Accepted,
    Ignored,
    TransferToAgentInviteSent,
    TransferToAgentInviteRejected,
    TransferToAgentInviteAccepted,
    TransferedToQueue,
    Terminated,
    ScheduleClose,
    CallCenterStopped,
    RefusedByCallCenter,
    AcceptedByCallCenter,
    Removed
}
