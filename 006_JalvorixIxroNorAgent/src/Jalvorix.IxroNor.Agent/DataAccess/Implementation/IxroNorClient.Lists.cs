namespace Jalvorix.IxroNor.Agent.DataAccess.Implementation;

using System.Threading.Tasks;
using Model.Rest;
using RestSharp;

public partial class IxroNorClient
{
    /// <summary>
    /// Gets iframes of all lots.
    /// </summary>
    /// <returns>Response with list of iframes.</returns>
    public async Task<GetLocationsIFramesResponse> GetLocationIFramesAsync()
    {
        var request = BuildRequest("/Lot/IFrameTabs", Method.Get);
        var response = await _client.ExecuteAsync<GetLocationsIFramesResponse>(request);

        this.CheckResponse(response);

        return response.Data ?? new GetLocationsIFramesResponse();
    }

    /// <summary>
    /// Gets monitoring settings of the call centre.
    /// </summary>
    /// <returns>Response with list of monitoring settings.</returns>
    public async Task<GetMonitoringSettingsResponse> GetMonitoringSettingsAsync()
    {
        var request = BuildRequest("/CallCenter/MonitoringSettings", Method.Get);
        var response = await _client.ExecuteAsync<GetMonitoringSettingsResponse>(request);

        this.CheckResponse(response);

        return response.Data ?? new GetMonitoringSettingsResponse();
    }
}
