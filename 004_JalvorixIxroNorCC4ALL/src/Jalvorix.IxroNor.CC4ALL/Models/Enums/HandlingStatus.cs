/*
 * Call handling states with implicit values 0 to 21 in declaration order, with UnAssigned at 0 and
 * AgentColdTransfered at 21; inserting a member shifts every later value.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum HandlingStatus
{
    UnAssigned, 
    Ringing,
    InCall,
    WarmRequested,
    WarmAgent,
    WarmCaller,
    Terminated,
    OnHold,
    Resumed,
    OperatorColdTransferInviteSent,
    OperatorColdTransferInviteAccepted,
    OperatorColdTransferInviteRejected,
    OperatorColdTransferInviteCancelled,
    PersonalParked,
    QueueWarmTransferStarted,
    QueueWarmTransferCancelled,
    QueueWarmTransferCommited,
    QueueWarmTransferAcceptedBySecondAgent,
    QueueWarmTransferSwitchedToCaller,
    QueueWarmTransferSwitchedToAgent,
    QueueColdTransferToCC4SQueue,
    AgentColdTransfered
}
