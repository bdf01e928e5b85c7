/*
 * Confirmation-step view model for closing the gate. The shared confirm control shows
 * ConfirmMessage, and ApplyCommand sends a parameterless CloseGateRequest through the base
 * ExecuteCommand, which handles the notifications.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using System.Windows.Input;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

internal class CloseGateViewModel : BaseConfirmCommandViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;

    public CloseGateViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
    }

    public override string CommandDisplayName => "Close Gate";

    public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
    {
        // ExecuteCommand catches send exceptions and returns false instead, so the analytics line
        // below runs whatever the outcome.
        await ExecuteCommand<CloseGateRequest>(null);
        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.CloseGate);
    }, CommandDisplayName);

    public override string ConfirmMessage => "Press Confirm to Close Gate";
}
