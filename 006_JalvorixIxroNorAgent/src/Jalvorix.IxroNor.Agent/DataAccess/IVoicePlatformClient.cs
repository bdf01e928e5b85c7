/*
 * Sends DTMF to an ongoing call identified by location and lane ids.
 */
namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IVoicePlatformClient
{
    Task SendDtmfToOngoingCallAsync(long locationId, long laneId);
}
