/*
 * Fetches customer configuration asynchronously with optional cancellation; the result may be
 * null.
 */
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface ICustomerConfigClient
{
    Task<CustomerConfig?> GetCustomerConfigAsync(CancellationToken token = default);
}
