/*
 * Supplies the ParkingBase vendor's revenue-control panel: the vendor icon, gate vending, and five
 * commands that each swap a vendor-specific form into the shared ActionControlPanel. The
 * constructor starts loading the vendor's action list at once and keeps the pending task, which
 * every Execute Action form receives. Each command follows one pattern: clear the panel, build the
 * user control with a new view model as its DataContext, add it, switch the flags from menu to
 * form, then record the form opening. Each form's back action switches the flags back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase.Actions.Monthlies;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase.Actions;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

public class ParkingBaseRevenueControlViewModel : BaseRevenueControlViewModel
{
    private readonly Lane _lane;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
    /// <summary>
    /// Assigned once in the constructor and never reassigned, so every Execute Action form opened
    /// from this view model shares one request and its result instead of reloading the actions.
    /// </summary>
    private Task<List<ParkingBaseSpecificAction>?>? _actionsLoadTask { get; set; }

    public ParkingBaseRevenueControlViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        IRatesProcessor ratesProcessor,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lot lot,
        Lane lane,
        ILogger logger,
        IAutofillingDataPublisher autofillingDataPublisher,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider)
        : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications,
              lot, logger)
    {
        _lane = lane;
        _autofillingDataPublisher = autofillingDataPublisher;
        _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;

        // The task is not awaited, so construction finishes at once while the request runs in the
        // background. Consumers await the stored task, which also carries any exception the
        // request throws.
        _actionsLoadTask = LoadActions();
    }

    /// <summary>
    /// Builds a new BitmapImage from the embedded pack resource on each read.
    /// </summary>
    public override BitmapImage VendorIcon =>
        new BitmapImage(
            new Uri(
                "pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/ParkingBaseIcon.png"));

    /// <summary>
    /// Delegates to a fresh ParkingBaseVendGateViewModel on each call and returns its result, so no
    /// gate state carries over between calls.
    /// </summary>
    public override async Task<bool> VendGateAsync()
    {
        return await new ParkingBaseVendGateViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            Logger).VendGateAsync();
    }

    /// <summary>
    /// The property is expression-bodied, so each read creates a new command object.
    /// </summary>
    public override ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
    {
        // Clearing first leaves only the new form in the panel; otherwise each open would append
        // another form next to the old one.
        UserControl.ActionControlPanel.Children.Clear();
        ParkingBaseActionUserControl execucteActionUserControl = new();
        execucteActionUserControl.DataContext = new ParkingBaseActionViewModel(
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
                // Back reverses the flag switch made below, returning from the form to the RC
                // menu.
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            },
            UserControl = this.UserControl
        };
        UserControl.ActionControlPanel.Children.Add(execucteActionUserControl);

        // These steps run in order, so if building the form throws, the flags stay unchanged and
        // no form opening is tracked.
        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;
        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
    },
        "ParkingBase Execute Action");

    /// <summary>
    /// Follows the same pattern as Execute Action, but the monthlies list view model also gets the
    /// autofilling publisher, the call-center time offset provider and the lot.
    /// </summary>
    public override ICommand MonthlyPassCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();
        ParkingBaseMonthliesListActionUserControl monthliesActionUserControl = new();
        monthliesActionUserControl.DataContext = new ParkingBaseMonthliesListActionViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            Logger,
            _autofillingDataPublisher,
            _callCenterTimeOffsetProvider,
            _lot)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            },
            UserControl = this.UserControl
        };
        UserControl.ActionControlPanel.Children.Add(monthliesActionUserControl);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;
        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.MonthlyReset);
    },
        "ParkingBase Monthly");

    /// <summary>
    /// Unlike the Execute Action and Monthly forms, this form's view model is not given
    /// UserControl; it receives the lane instead.
    /// </summary>
    public override ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();
        ParkingBaseSetLostTicketUserControl useControl = new();
        useControl.DataContext = new ParkingBaseSetLostTicketViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            _lane,
            Logger)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            }
        };
        UserControl.ActionControlPanel.Children.Add(useControl);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;
        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket);
    },
        "ParkingBase Set Lost Ticket");

	/// <summary>
	/// Passes the same autofilling, time-offset and lot dependencies as the monthlies form. Like
	/// Set Lost Ticket, it does not set UserControl.
	/// </summary>
	public override ICommand ShowTicketInfoCommand => new ErrorHandlingDelegateCommand(() =>
	{
		UserControl.ActionControlPanel.Children.Clear();
		ParkingBaseShowTicketInfoUserControl useControl = new();
		useControl.DataContext = new ParkingBaseShowTicketInfoViewModel(
			_revenueControlClient,
			_revenueControlSettings,
			_analyticsTracker,
			_wpfNotifications,
			Logger,
            _autofillingDataPublisher,
            _callCenterTimeOffsetProvider,
            _lot)
        {
			BackCommandAction = () =>
			{
				IsRCActionFormOpened = false;
				IsRCMenuOpened = true;
			}
		};
		UserControl.ActionControlPanel.Children.Add(useControl);

		IsRCMenuOpened = false;
		IsRCActionFormOpened = true;
		_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ShowTicket);
	},
	   "Show Ticket Info");

	/// <summary>
	/// Built the same way as Show Ticket Info, using the set-price view model and the SetPrice
	/// analytics form.
	/// </summary>
	public override ICommand SetPriceCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();
        ParkingBaseSetPriceUserControl useControl = new();
        useControl.DataContext = new ParkingBaseSetPriceViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            Logger,
            _autofillingDataPublisher,
            _callCenterTimeOffsetProvider,
            _lot)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            }
        };
        UserControl.ActionControlPanel.Children.Add(useControl);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;
        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.SetPrice);
    },
        "Set Price");

    /// <summary>
    /// Runs once per view model through _actionsLoadTask. A null or unsuccessful response is logged
    /// with its content and yields null. A successful one yields Data?.Actions, which is also null
    /// when the payload has no data, so consumers must handle null in both cases.
    /// </summary>
    private async Task<List<ParkingBaseSpecificAction>?> LoadActions()
    {
        var actionsResponse = await _revenueControlClient.GetParkingBaseActionsAsync();
        if (actionsResponse is null || !actionsResponse.IsSuccessful)
        {
            Logger.LogWarning("Loading actions failed. Response: {Response}", actionsResponse?.Content);
            return null;
        }

        return actionsResponse.Data?.Actions;
    }
}
