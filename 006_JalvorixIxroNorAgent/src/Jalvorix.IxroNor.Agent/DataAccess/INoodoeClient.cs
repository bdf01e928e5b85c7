/*
 * Declares station queries that may return null and station commands that return a success flag
 * with an error string, covering charging start and stop, reset and maintenance mode.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface INoodoeClient
{
    Task<NoodoeStationResponse?> GetNoodoeStationAsync(string stationId);
    Task<NoodoeStationTariffResponse?> GetNoodoeStationTariffAsync(string stationId);
    Task<NoodoeSiteResponse?> GetLocationNoodoeSiteAsync(string siteId);
    /// <summary>
    /// Charging commands address one port on a station, while reset and maintenance mode take only
    /// the station id.
    /// </summary>
    Task<(bool Value, string Error)> StartChargingNoodoeStationAsync(string stationId, string portId);
    Task<(bool Value, string Error)> StopChargingNoodoeStationAsync(string stationId, string portId);
    Task<(bool Value, string Error)> ResetNoodoeStationAsync(string stationId);
    Task<(bool Value, string Error)> SetMaintenanceModeNoodoeStationAsync(string stationId, bool enabled);

    Task<NoodoeStationChargeSessionsResponse?> GetNoodoeStationChargeSessionsAsync(string stationId,
        DateTimeOffset? from,
        DateTimeOffset? to);

    Task<NoodoeChargeSessionResponse?> GetNoodoeChargeSessionAsync(string sessionId);

}
