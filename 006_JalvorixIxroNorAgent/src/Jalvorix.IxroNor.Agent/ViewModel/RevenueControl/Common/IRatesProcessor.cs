/*
 * Declares the asynchronous retrieval of rates and of prices, each returned as a read-only list of
 * RateItem, and both take an optional cancellation token that defaults to none.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    public interface IRatesProcessor
    {
        public Task<IReadOnlyList<RateItem>> GetRatesAsync(CancellationToken token = default);
        public Task<IReadOnlyList<RateItem>> GetPricesAsync(CancellationToken token = default);
    }
}
