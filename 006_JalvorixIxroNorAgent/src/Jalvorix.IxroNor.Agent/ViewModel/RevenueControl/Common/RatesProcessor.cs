/*
 * Merges the location's configured rates with rates fetched from the revenue-control system into
 * one list. When the lot has revenue control enabled and the manufacturer can supply rates,
 * revenue rates are fetched, and any already linked from a location rate are dropped. Revenue-only
 * entries come first and have no price; location rates follow, sorted by Order. The two public
 * methods filter this merged list in different ways.
 */
using Microsoft.Extensions.Logging;
using RestSharp;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

internal class RatesProcessor : IRatesProcessor
{
    private readonly IRevenueControlClient _revenueControlClient;
    private readonly ILocationClient _locationClient;
    private readonly Model.RevenueControl _manufacturer;
    private readonly Lot _lot;
    private readonly ILogger _logger;
    private readonly RevenueControlSettings _revenueControlSettings;

    public RatesProcessor(IRevenueControlClient revenueControlClient, ILocationClient locationClient, Model.RevenueControl manufacturer, Lot lot, ILogger logger, RevenueControlSettings revenueControlSettings)
    {
        _revenueControlClient = revenueControlClient;
        _locationClient = locationClient;
        _manufacturer = manufacturer;
        _lot = lot;
        _logger = logger;
        _revenueControlSettings = revenueControlSettings;
    }

    public async Task<IReadOnlyList<RateItem>> GetRatesAsync(CancellationToken token = default)
    {
        var allRates = await GetAllRatesAsync(token);
        // Keeps entries tied to a revenue rate: every revenue-only entry, plus the location rates
        // that are linked to one.
        return allRates.Where(x => x.RevenueRate != null).ToList();
    }

    public async Task<IReadOnlyList<RateItem>> GetPricesAsync(CancellationToken token = default)
    {
        var allRates = await GetAllRatesAsync(token);
        // Revenue-only entries have a null Rate, and a null compared with zero is false, so only
        // priced location rates appear here.
        return allRates.Where(x => x.Rate > 0).ToList();
    }

    private async Task<IReadOnlyList<RateItem>> GetAllRatesAsync(CancellationToken token = default)
    {
        var locationRatesTask = _locationClient.GetLocationRatesAsync(_lot.Id);
        var locationRates = await locationRatesTask;
        // A failed location call is only logged. Processing continues, and LocationRates may then
        // be null.
        if (!locationRates.Success)
        {
            _logger.LogError($"Location rates getting failed: {locationRates.Message}.");
        }

        var revenueRates = new List<RateItem>();
        if (_lot.RevenueControlEnabled && _manufacturer.CanGetRates)
        {
            var response = await _revenueControlClient.GetRatesAsync(_lot.Id, _revenueControlSettings.CallId);
            if (response.Data?.Rates != null)
            {
                revenueRates = response.Data.Rates
                    .Where(x => locationRates.LocationRates == null || !locationRates.LocationRates.Any(l => l.RevenueRate?.Id == x.Id))
                    .Select(x => new RateItem()
                    {
                        Id = x.Id,
                        Name = x.Name,
                        Rate = null,
                        RevenueRate = x
                    })
                    .ToList();
            }
        }

        var rates = new List<RateItem>();
        rates.AddRange(revenueRates);
        if (locationRates.LocationRates != null)
        {
            // Example name: a rate linked to "Daily" with RateStr "10" becomes "Daily $10"; an
            // unlinked rate becomes "$10".
            rates.AddRange(locationRates.LocationRates.OrderBy(x => x.Order).Select(x => new RateItem()
            {
                Id = x.RevenueRate?.Id,
                Name = x.RevenueRate != null ? $"{x.RevenueRate.Name} ${x.RateStr}" : $"${x.RateStr}",
                Rate = x.Rate,
                RevenueRate = x.RevenueRate
            }));
        }
        return rates;
    }
}
