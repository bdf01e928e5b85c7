/*
 * Fetches transactions for a facility id between start and end DateTime values.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IParkchirpClient
{
    Task<GetParkchirpTransactionsResponse> GetParkchirpTransactionsAsync(string facilityId, DateTime start, DateTime end);
}
