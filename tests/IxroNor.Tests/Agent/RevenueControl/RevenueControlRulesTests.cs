using System.Windows.Input;
using IxroNor.Tests.Agent.Client;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace IxroNor.Tests.Agent.RevenueControl;

/// <summary>The rules the revenue-control actions rest on: rate lists, validation prices, ticket times in the lot's zone.</summary>
public class RevenueControlRulesTests(IxroNorClientFixture f) : IClassFixture<IxroNorClientFixture>
{
    /// <summary>An action form over the real request base, to read the validation price list it offers.</summary>
    private sealed class ValidationForm(IRevenueControlClient client, RevenueControlSettings settings)
        : BaseActionViewModel(client, settings, Recorder<IWpfNotificationsService>.Create().Service, NullLogger.Instance)
    {
        public override IRevenueControlCommandParams GetRevenueControlCommandParams() => null!;

        public override string CommandDisplayName => "Validate";

        public override ICommand ApplyCommand => null!;

        public Task<List<ValidationDiscount>?> PricesAsync() => GetValidationPriceList();
    }

    private async Task<RatesProcessor> RatesAsync(string vendor)
    {
        var manufacturer = (await f.Get<ICallCenterClient>().GetRevenueControlsAsync()).Data!.Single(m => m.Name == vendor);
        var lot = (await f.Get<ILocationClient>().GetLotsAsync()).Data!.Single(l => l.Id == 1);
        return new RatesProcessor(f.Get<IRevenueControlClient>(), f.Get<ILocationClient>(), manufacturer, lot, NullLogger.Instance,
            new RevenueControlSettings { LotId = 1, LaneId = 11, CallId = "call-9" });
    }

    [Fact]
    public async Task Rates_join_the_vendor_rates_with_the_lot_rates_without_repeating_a_linked_rate()
    {
        var rates = await RatesAsync("Tiba");

        // r2 is linked to the lot's "Daily max" rate: offered once, with the lot's price.
        Assert.Equal(["Hourly", "Daily max $30.00"], (await rates.GetRatesAsync()).Select(r => r.Name));
        Assert.Equal(["r1", "r2"], (await rates.GetRatesAsync()).Select(r => r.Id));
        Assert.Equal("?LotId=1&CallId=call-9", f.Server.LastRequest("/api/RevenueControl/Rates")!.Query);
        // Prices are the lot's priced rates only.
        Assert.Equal(["$5.00", "Daily max $30.00"], (await rates.GetPricesAsync()).Select(r => r.Name));
    }

    [Fact]
    public async Task A_vendor_without_rates_offers_only_the_lots_linked_rates()
    {
        var before = f.Server.Requests.Count(r => r.Path.EndsWith("/api/RevenueControl/Rates"));

        var rates = await RatesAsync("Zeag");

        Assert.Equal(["Daily max $30.00"], (await rates.GetRatesAsync()).Select(r => r.Name));
        Assert.Equal(before, f.Server.Requests.Count(r => r.Path.EndsWith("/api/RevenueControl/Rates")));
    }

    [Fact]
    public async Task Validation_prices_are_the_lots_discounts()
    {
        var client = f.Get<IRevenueControlClient>();

        var harbor = await new ValidationForm(client, new RevenueControlSettings { LotId = 1, CallId = "call-9" }).PricesAsync();
        var airport = await new ValidationForm(client, new RevenueControlSettings { LotId = 2, CallId = "call-9" }).PricesAsync();

        Assert.Equal(["Hotel guest", "Cinema 2h"], harbor!.Select(d => d.ValidationName));
        Assert.Equal("v1", harbor![0].ValidationId);
        Assert.Empty(airport!);
    }

    /// <summary>The Agent's time-zone offsets; with the lot's zone given it needs neither call centres nor regions.</summary>
    private static CallCenterTimeOffsetProvider LotZone() =>
        new(NullLogger<CallCenterTimeOffsetProvider>.Instance, Options.Create(new AppSettings()), null!, null!);

    [Fact]
    public void Parking_Base_times_move_to_the_lots_zone_and_empty_times_stay_empty()
    {
        var zone = LotZone();
        var enter = new DateTimeOffset(2026, 12, 10, 13, 0, 0, TimeSpan.Zero);
        var ticket = new ParkingBaseTicket { Enter = enter, Exit = enter.AddHours(2) };
        var monthly = new ParkingBaseMonthlyParker { Parks = [new ParkingBaseTicket { Enter = enter }] };
        var reservation = new ParkingBaseReservation { CheckinTime = enter };

        var tickets = ParkingBaseTimesConverterHelper.AdjustTimes([ticket], zone, "EST");
        ParkingBaseTimesConverterHelper.AdjustTimes(monthly, zone, "EST");
        ParkingBaseTimesConverterHelper.AdjustTimes(reservation, zone, "EST");

        Assert.Equal(enter.AddHours(-5), tickets.Single().Enter);
        Assert.Equal(enter.AddHours(-3), ticket.Exit);
        Assert.Equal(default, ticket.ValidationStart);
        Assert.Equal(enter.AddHours(-5), monthly.Parks.Single()!.Enter);
        Assert.Equal(enter.AddHours(-5), reservation.CheckinTime);
        Assert.Null(reservation.CheckoutTime);
        Assert.Empty(ParkingBaseTimesConverterHelper.AdjustTimes((List<ParkingBaseTicket>)null!, zone, "EST"));
    }

    [Fact]
    public void FlashParcs_ticket_times_move_to_the_lots_zone()
    {
        var zone = LotZone();
        var arrived = new DateTime(2026, 12, 10, 13, 0, 0, DateTimeKind.Unspecified);
        var local = new DateTime(2026, 12, 10, 13, 0, 0, DateTimeKind.Local);
        var tickets = new List<GrmFlashParcsTicket> { new() { Arrived = arrived }, new() { Arrived = local, Departed = local } };

        FlashTimesConverterHelper.AdjustTimes(tickets, zone, "PST");

        Assert.Equal(arrived.AddHours(-8), tickets[0].Arrived);
        Assert.Null(tickets[0].Departed);
        Assert.Equal(local.ToUniversalTime().AddHours(-8), tickets[1].Departed);
    }
}
