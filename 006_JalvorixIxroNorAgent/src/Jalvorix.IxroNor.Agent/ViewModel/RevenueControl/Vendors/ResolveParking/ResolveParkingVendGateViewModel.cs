/*
 * Vends the lane's gate by sending a Vend command that names the gate with the lane's
 * FacilityLaneCode. It logs the result and records a VendGate analytics event whether or not the
 * call succeeded. VendGateAsync returns true only when the result exists and reports Success.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;

public class ResolveParkingVendGateViewModel : VendGateViewModel
{
    private readonly Lane _lane;

    public ResolveParkingVendGateViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger, Lane lane) :
        base(revenueControlClient, revenueControlSettings, analyticsTracker, wpfNotifications, logger)
    {
        _lane = lane;
    }

    public override async Task<bool> VendGateAsync()
    {
        var request = await ExecuteCommand<ExecuteActionRequest, ResolveParkingExecuteActionResponse>(GetRevenueControlCommandParams());
        
        // A null result is logged with an empty value, because the null-conditional yields null.
        _logger.LogInformation($"Vend gate result: {request?.Success}");
        // Recorded on every attempt, not only on successful ones.
        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.VendGate);

        // Both a null result and a false Success give false.
        return request?.Success == true;
    }

    public override IRevenueControlCommandParams GetRevenueControlCommandParams() =>
        new ResolveParkingExecuteActionCommandParams
        {
            AppGateGuid = _lane.FacilityLaneCode,
            Command = ResolveParkingCommand.Vend
        };
}
