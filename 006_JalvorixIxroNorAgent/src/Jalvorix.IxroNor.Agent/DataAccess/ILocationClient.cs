/*
 * Reads lots and lanes, plus per-lot iframes, contacts and rates.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface ILocationClient
{
    Task<GetLotsResponse> GetLotsAsync();
    Task<GetLanesResponse> GetLanesAsync();
    /// <summary>
    /// This overload takes no lot id and returns the plural iframe response type, while the
    /// overload below is scoped to one lot.
    /// </summary>
    Task<GetLocationsIFramesResponse> GetLocationIFramesAsync();
    Task<GetLocationIFramesResponse> GetLocationIFramesAsync(long lotId);
    Task<LocationContactsResponse> GetLocationContactsAsync(long lotId);
    Task<LocationRatesResponse> GetLocationRatesAsync(long lotId);
}
