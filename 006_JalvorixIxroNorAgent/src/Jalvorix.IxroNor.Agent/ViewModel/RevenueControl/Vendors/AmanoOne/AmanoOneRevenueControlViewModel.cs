/*
 * Hosts the Amano One variant of the revenue control panel: it supplies the vendor icon, opens a
 * gate through a separate view model, and swaps vendor-specific forms into the shared action
 * panel. Each form command follows the same steps: clear the panel, build a user control with a
 * new view model, wire a back action that restores the menu, add the control, flip the menu and
 * form flags, then record the form opening in analytics. The vendor action list is requested once,
 * when this view model is built, and that pending task is handed to each action form opened later,
 * so the request is not repeated per form.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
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
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.AmanoOne;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;

public class AmanoOneRevenueControlViewModel : BaseRevenueControlViewModel
{
    /// <summary>
    /// Pending result of LoadActions, started by the constructor and shared with each action form;
    /// it yields null when the request fails or the response has no action list, and an exception
    /// thrown by the client call is stored in the task and surfaces only where the task is awaited.
    /// </summary>
    private Task<List<AmanoOneSpecificAction>?> _actionsLoadTask { get; set; }
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private readonly Lane _lane;

    public AmanoOneRevenueControlViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        IRatesProcessor ratesProcessor,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lot lot,
        Lane lane,
        ILogger logger,
        IAutofillingDataPublisher autofillingDataPublisher)
        : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker,
            wpfNotifications, lot, logger)
    {
        _lane = lane;
        _autofillingDataPublisher = autofillingDataPublisher;
        // LoadActions runs synchronously up to its first await, so the client request is issued
        // here, after the base constructor has set the client and logger it uses.
        _actionsLoadTask = LoadActions();
    }

    /// <summary>
    /// Each read builds a new BitmapImage from the application's pack resource URI.
    /// </summary>
    public override BitmapImage VendorIcon => new(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/AmanoOneIcon.png"));

    public override async Task<bool> VendGateAsync()
    {
        // A fresh gate view model is built for every call, so no state carries over between gate
        // openings; its bool result is passed through unchanged.
        var viewModel = new AmanoOneVendGateViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            Logger,
            _lane);
        var result = await viewModel.VendGateAsync();

        return result;
    }

    /// <summary>
    /// Expression-bodied, so each read of this property creates a new command instance.
    /// </summary>
    public override ICommand ShowTicketInfoCommand => new ErrorHandlingDelegateCommand(() =>
    {
        // Clearing first keeps a single form in the panel; without it the new form would be added
        // alongside the previous one.
        UserControl.ActionControlPanel.Children.Clear();

        var content = new AmanoOneShowTicketInfoUserControl();
        content.DataContext = new AmanoOneShowTicketInfoViewModel(_revenueControlClient, _revenueControlSettings,
            _analyticsTracker, _wpfNotifications, _autofillingDataPublisher, _lane, Logger)
        {
            BackCommandAction = () =>
            {
                // Runs when the form's back action fires: hides the form and shows the menu again,
                // reversing the two flags set below.
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            }
        };
        UserControl.ActionControlPanel.Children.Add(content);

        // The two flags are kept opposite, so the menu closes exactly when a form opens.
        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ShowTicket);
    }, "AmanoOne Show Ticket Info");

    public override ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();

        var content = new AmanoOneSetLostTicketUserControl();
        content.DataContext = new AmanoOneSetLostTicketViewModel(_revenueControlClient,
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
        UserControl.ActionControlPanel.Children.Add(content);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket);
    }, "AmanoOne Set Lost Ticket");

    public override ICommand ValidateTicketCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();

        var content = new AmanoOneValidateTicketUserControl();
        content.DataContext = new AmanoOneValidateTicketViewModel(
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
        UserControl.ActionControlPanel.Children.Add(content);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ValidateTicket);
    }, "AmanoOne Validate Ticket");

    public override ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();

        var content = new AmanoOneActionUserControl();
        // Besides the shared actions task, this form also receives the parent UserControl, unlike
        // the other forms opened here.
        content.DataContext = new AmanoOneActionViewModel(_revenueControlClient, _revenueControlSettings,
            _analyticsTracker, _wpfNotifications, _actionsLoadTask, _autofillingDataPublisher, _lane, Logger)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            },

            UserControl = UserControl
        };

        UserControl.ActionControlPanel.Children.Add(content);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
    }, "AmanoOne Execute Action");

    public override ICommand MonthlyPassCommand => new ErrorHandlingDelegateCommand(() =>
    {
        UserControl.ActionControlPanel.Children.Clear();

        var content = new AmanoOneMonthliesListActionUserControl();
        content.DataContext = new AmanoOneMonthliesListActionViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            _lane, _autofillingDataPublisher, Logger)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            }
        };
        UserControl.ActionControlPanel.Children.Add(content);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        // Monthly pass opening is tracked with an explicit analytics event type in addition to the
        // form, unlike the other forms.
        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.MonthlyOpen,
            AnalyticsEventType.RevenueControlMonthlyOpen);
    }, "Monthly Pass");

    /// <summary>
    /// Returns null in two cases: a missing or unsuccessful response, which is logged with its
    /// content, and a successful response whose data or action list is null.
    /// </summary>
    private async Task<List<AmanoOneSpecificAction>?> LoadActions()
    {
        var actionsResponse = await _revenueControlClient.GetAmanoOneActionsAsync();

        if (actionsResponse == null || !actionsResponse.IsSuccessful)
        {
            Logger.LogWarning($"Loading actions failed. Response: {actionsResponse?.Content}");
            return null;
        }

        // Data may be null even on success; the null-conditional access below turns that into a
        // null list instead of throwing.
        var model = actionsResponse.Data;
        var list = model?.Actions;

        return list;
    }
}
