using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface INoodoeClient
{
    Task<NoodoeStationResponse?> GetNoodoeStationAsync(string stationId);
    Task<NoodoeStationTariffResponse?> GetNoodoeStationTariffAsync(string stationId);
    Task<NoodoeSiteResponse?> GetLocationNoodoeSiteAsync(string siteId);
    Task<(bool, string)> StartChargingNoodoeStationAsync(string stationId, string portId);
    Task<(bool, string)> StopChargingNoodoeStationAsync(string stationId, string portId);
    Task<(bool, string)> ResetNoodoeStationAsync(string stationId);
    Task<(bool, string)> SetMaintenanceModeNoodoeStationAsync(string stationId, bool enabled);

    Task<NoodoeStationChargeSessionsResponse?> GetNoodoeStationChargeSessionsAsync(string stationId,
        DateTimeOffset? from,
        DateTimeOffset? to);

    Task<NoodoeChargeSessionResponse?> GetNoodoeChargeSessionAsync(string sessionId);

}
