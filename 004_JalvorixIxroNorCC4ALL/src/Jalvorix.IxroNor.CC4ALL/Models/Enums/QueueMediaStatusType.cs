/*
 * Queue media states valued 0 to 9, with Waiting at 0 and FallBack at 9.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum QueueMediaStatusType
{
    Waiting,
    Offering,
    Assigned,
    ColdTransferRinging,
    ColdTransfer,
    WarmTransferRinging,
    WarmTransferInitialized,
    WarmTransfer,
    Parked,
    FallBack
}
