/*
 * Provides the parking vendor's revenue control screen. It starts fetching the available actions
 * in its constructor and then hands that one task to every action list it opens. Vending the gate
 * is delegated to a separate vend view model built for the current lane. ExecuteActionCommand puts
 * an action list form into the panel and switches the menu and form flags. That form's back action
 * reverses the flags.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ResolveParking;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;

public class ResolveParkingRevenueControlViewModel : BaseRevenueControlViewModel
{
    private readonly Lane _lane;
    /// <summary>
    /// Created once per screen, so reopening the action list reuses the first fetch's outcome,
    /// including a null result.
    /// </summary>
    private Task<List<ResolveParkingSpecificAction>?> _actionsLoadTask { get; set; }

    public ResolveParkingRevenueControlViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        IRatesProcessor ratesProcessor,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lot lot,
        Lane lane,
        ILogger logger) : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
    {
        _lane = lane;
        _actionsLoadTask = LoadActions();
    }

    /// <summary>
    /// Builds a new image from the packed resource on every read.
    /// </summary>
    public override BitmapImage VendorIcon => new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/ResolveParkingIcon.png"));

    public override async Task<bool> VendGateAsync()
    {
        // A fresh vend view model is built per call, so it carries no state from earlier vends.
        var viewModel = new ResolveParkingVendGateViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _lane);
        var result = await viewModel.VendGateAsync(); 
        
        return result;
    }

    /// <summary>
    /// Expression-bodied, so every read creates a new command object.
    /// </summary>
    public override ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();
        var uControl = new ResolveParkingActionUserControl
        {
            DataContext = new ResolveParkingActionViewModel(
                _revenueControlClient,
                _revenueControlSettings,
                _analyticsTracker,
                _wpfNotifications,
                _actionsLoadTask,
                _lane,
                Logger)
            {
                BackCommandAction = () =>
                {
                    IsRCActionFormOpened = false;
                    IsRCMenuOpened = true;
                },
                UserControl = UserControl
            }
        };
        UserControl.ActionControlPanel.Children.Add(uControl);
        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;
        
        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
    }, "Resolve Parking Execute Action");
    
    private async Task<List<ResolveParkingSpecificAction>?> LoadActions()
    {
        var response = await _revenueControlClient.GetResolveParkingActionsAsync();
        // Treats both a null response and an unsuccessful one as failure, logging the content when
        // there is any.
        if (response is not { IsSuccessful: true })
        {
            Logger.LogWarning("Loading actions failed. Response: {Response}", response?.Content);
            return null;
        }

        // Also yields null when the response has no Data, which the list form treats the same way
        // as a failed fetch.
        return response.Data?.Actions;
    }
}
