/*
 * Holds error code strings as constants whose values equal their own identifiers, so nameof on a
 * constant and the constant itself yield the same text.
 */
namespace Jalvorix.IxroNor.Agent.DataAccess;

public static class IxroNorErrorCodes
{
    public const string RevenueDeviceNotLinkedToInLane = "RevenueDeviceNotLinkedToInLane";
    public const string ParkChirpTransactionsResponseWindowExceeded1Month = "ParkChirpTransactionsResponseWindowExceeded1Month";
    public const string ParkChirpTransactionsResponseStartTimeMore3Month = "ParkChirpTransactionsResponseStartTimeMore3Month";
    public const string ParkChirpTransactionsResponseEndTimeMore3Month = "ParkChirpTransactionsResponseEndTimeMore3Month";
}
