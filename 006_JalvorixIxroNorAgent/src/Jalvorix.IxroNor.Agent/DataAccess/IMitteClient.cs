/*
 * Fetches planned uses and sessions for a facility id within a start and end DateTime window.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IMitteClient
{
    Task<GetMittePlannedUsesResponse> GetMittePlannedUsesAsync(string facilityId, DateTime start, DateTime end);
    Task<GetMitteSessionsResponse> GetMitteSessionsAsync(string facilityId, DateTime start, DateTime end);
}
