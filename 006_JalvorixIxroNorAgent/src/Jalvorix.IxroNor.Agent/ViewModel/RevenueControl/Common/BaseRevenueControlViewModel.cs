/*
 * Base view model for a vendor's revenue-control panel. It holds the shared services and the lot,
 * exposes the enable flags and commands the view binds to, and tracks two booleans that decide
 * whether the menu or the action form is shown. Each form command clears
 * UserControl.ActionControlPanel and adds a new user control whose DataContext is a freshly built
 * request view model. It then swaps the menu for the form and records the form opening with the
 * analytics tracker. The view model's BackCommandAction reverses that swap. VendGateAsync sends
 * the vend command directly, without showing a form.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.RevControl.Settings;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

public abstract class BaseRevenueControlViewModel : ViewModelBase, IDisposable, IRevenueControlModel
{
    protected readonly IRevenueControlClient _revenueControlClient;
    protected readonly RevenueControlSettings _revenueControlSettings;
    protected readonly IRatesProcessor _ratesProcessor;
    protected readonly RevenueAnalyticsTracker _analyticsTracker;
    protected readonly IWpfNotificationsService _wpfNotifications;
    protected ILogger Logger { get; }
    protected readonly Lot _lot;

    public BaseRevenueControlViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        IRatesProcessor ratesProcessor,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lot lot,
        ILogger logger)
    {
        _revenueControlClient = revenueControlClient;
        _revenueControlSettings = revenueControlSettings;
        _ratesProcessor = ratesProcessor;
        _analyticsTracker = analyticsTracker;
        _wpfNotifications = wpfNotifications;
        _lot = lot;
        Logger = logger;
    }

    /// <summary>
    /// Deserializes the lot's JSON client settings on every call instead of caching them, so it
    /// reflects the current contents of _lot.RevenueClientSettings.
    /// </summary>
    public bool UseRevenueControlToOpenGate()
    {
        var clientSettings = JsonConvert.DeserializeObject<ClientSettingsBase>(_lot.RevenueClientSettings);
        // JSON that deserializes to nothing, such as the literal null, is logged with the raw text
        // and then turned into an exception. Callers must be ready for this method to throw.
        if (clientSettings == null)
        {
            Logger.LogError("Empty RevenueClientSettings. {lotRevenueClientSettings}", _lot.RevenueClientSettings);
            throw new Exception("Base client settings cannot be empty.");
        }
        return clientSettings.UseRevenueControlToOpenGate;
    }


    /// <summary>
    /// Each vendor subclass supplies its own icon.
    /// </summary>
    public abstract BitmapImage VendorIcon { get; }

    /// <summary>
    /// The host control whose ActionControlPanel receives the forms. Every form command below
    /// dereferences it, so it must be assigned before any of them runs.
    /// </summary>
    public View.RevenueControl.Redesign.RevenueControl UserControl { get; set; }

    public bool IsRCMenuOpened
    {
        get => _isRCMenuOpened;
        // Raises PropertyChanged on every assignment, even when the value is unchanged, so bound
        // menu visibility always refreshes.
        set
        {
            _isRCMenuOpened = value;
            OnPropertyChanged(nameof(IsRCMenuOpened));
        }
    }

    public bool IsRCActionFormOpened
    {
        get => _isRCActionFormOpened;
        set
        {
            _isRCActionFormOpened = value;
            OnPropertyChanged(nameof(IsRCActionFormOpened));
        }
    }

    /// <summary>
    /// Because this is expression-bodied, each read of the property creates a new command object.
    /// The same holds for all command properties here.
    /// </summary>
    public ICommand OpenRCMenuCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () => IsRCMenuOpened = true);

    public ICommand CloseRCMenuCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () => IsRCMenuOpened = false);

    public ICommand CloseRCActionFormCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () => IsRCActionFormOpened = false);

    private bool _isRCMenuOpened;
    private bool _isRCActionFormOpened;

    /// <summary>
    /// The enable flags are plain auto-properties with no change notification. Subclasses override
    /// them to switch features for their vendor.
    /// </summary>
    public virtual bool IsVendGateEnabled { get; set; }
    public virtual bool IsShowTicketInfoEnabled { get; set; }
    public virtual bool IsValidateTicketEnabled { get; set; }
    public virtual bool IsSetPriceEnabled { get; set; }
    public virtual bool IsCloseGateEnabled { get; set; }
    public virtual bool IsSetLostTicketEnabled { get; set; }
    public virtual bool IsSwallowTicketEnabled { get; set; }
    public virtual bool IsEjectTicketEnabled { get; set; }
    public virtual bool IsExecuteActionEnabled { get; set; }
    public virtual bool IsMonthlyPassEnabled { get; set; }

    public virtual ICommand ShowTicketInfoCommand
        => new ErrorHandlingDelegateCommand(
            executeMethod: () =>
            {
                // Clearing first keeps exactly one form in the panel. Without it, each opened form
                // would stack under the previous ones.
                UserControl.ActionControlPanel.Children.Clear();

                var children = new ShowTicketInfoUserControl();
                children.DataContext = new ShowTicketInfoViewModel(
                    _revenueControlClient,
                    _revenueControlSettings,
                    _analyticsTracker,
                    _wpfNotifications,
                    Logger)
                {
                    BackCommandAction = () =>
                    {
                        // Going back closes the form and shows the menu again. This is the same
                        // pattern used by every form below.
                        IsRCActionFormOpened = false;
                        IsRCMenuOpened = true;
                    }
                };

                UserControl.ActionControlPanel.Children.Add(children);

                // The menu is closed and the form opened only after the new control is already in
                // the panel.
                IsRCMenuOpened = false;
                IsRCActionFormOpened = true;

                _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ShowTicket);
            },
            commandDescription: "Show ticket info.");

    public virtual ICommand ValidateTicketCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () =>
        {
            return;
        },
        commandDescription: "Validate ticket.");

    /// <summary>
    /// Unlike the other form commands, this one takes an object parameter, which the body ignores.
    /// It is also the only form that is given _ratesProcessor, which its view model uses to get
    /// rates.
    /// </summary>
    public virtual ICommand SetPriceCommand => new ErrorHandlingDelegateCommand<object>(
                executeMethod: (win) =>
                {
                    UserControl.ActionControlPanel.Children.Clear();
                    var children = new SetPriceUserControl();
                    children.DataContext = new SetPriceViewModel(
                        _revenueControlClient,
                        _revenueControlSettings,
                        _ratesProcessor,
                        _analyticsTracker,
                        _wpfNotifications,
                        Logger)
                    {
                        BackCommandAction = () =>
                        {
                            IsRCActionFormOpened = false;
                            IsRCMenuOpened = true;
                        }
                    };

                    UserControl.ActionControlPanel.Children.Add(children);

                    IsRCMenuOpened = false;
                    IsRCActionFormOpened = true;

                    _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.SetPrice);
                },
                commandDescription: "Set price.");

    /// <summary>
    /// Runs the vend command without a form by creating a VendGateViewModel directly. The analytics
    /// event is recorded after the await, whether the result is true or false.
    /// </summary>
    public virtual async Task<bool> VendGateAsync()
    {
        var vm = new VendGateViewModel(
                    _revenueControlClient,
                    _revenueControlSettings,
                    _analyticsTracker, _wpfNotifications, Logger);
        var result = await vm.VendGateAsync();
        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.VendGate);
        return result;
    }

    public virtual ICommand CloseGateCommand => new ErrorHandlingDelegateCommand(
            executeMethod: () =>
            {
                UserControl.ActionControlPanel.Children.Clear();

                // Gate and ticket-handling commands reuse the generic confirm control; the view
                // model set as DataContext supplies the message and the action.
                var children = new BaseConfirmCommandUserControl();
                children.DataContext = new CloseGateViewModel(
                    _revenueControlClient,
                    _revenueControlSettings,
                    _analyticsTracker, _wpfNotifications, Logger)
                {
                    BackCommandAction = () =>
                    {
                        IsRCActionFormOpened = false;
                        IsRCMenuOpened = true;
                    }
                };

                UserControl.ActionControlPanel.Children.Add(children);

                IsRCMenuOpened = false;
                IsRCActionFormOpened = true;

                _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.CloseGate);
            },
            commandDescription: "Close gate.");

    /// <summary>
    /// The lost-ticket flow has its own control rather than the generic confirm control.
    /// </summary>
    public virtual ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () =>
        {
            UserControl.ActionControlPanel.Children.Clear();

            var children = new SetLostTicketUserControl();
            children.DataContext = new SetLostTicketViewModel(
                _revenueControlClient,
                _revenueControlSettings,
                _analyticsTracker,
                _wpfNotifications,
                Logger)
            {
                BackCommandAction = () =>
                {
                    IsRCActionFormOpened = false;
                    IsRCMenuOpened = true;
                }
            };

            UserControl.ActionControlPanel.Children.Add(children);

            IsRCMenuOpened = false;
            IsRCActionFormOpened = true;

            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket);
        },
        commandDescription: "Set lost ticket.");

    /// <summary>
    /// Follows the same confirm-control pattern as closing the gate, with the swallow-ticket view
    /// model.
    /// </summary>
    public virtual ICommand SwallowTicketCommand => new ErrorHandlingDelegateCommand(
    executeMethod: () =>
    {
        UserControl.ActionControlPanel.Children.Clear();

        var children = new BaseConfirmCommandUserControl();
        children.DataContext = new SwallowTicketViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            Logger)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            }
        };

        UserControl.ActionControlPanel.Children.Add(children);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.SwallowTicket);
    }, commandDescription: "Swallow ticket.");

    /// <summary>
    /// Follows the same confirm-control pattern, with the eject-ticket view model.
    /// </summary>
    public virtual ICommand EjectTicketCommand => new ErrorHandlingDelegateCommand(
    executeMethod: () =>
    {
        UserControl.ActionControlPanel.Children.Clear();

        var children = new BaseConfirmCommandUserControl();
        children.DataContext = new EjectTicketViewModel(
            _revenueControlClient,
            _revenueControlSettings,
            _analyticsTracker,
            _wpfNotifications,
            Logger)
        {
            BackCommandAction = () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            }
        };

        UserControl.ActionControlPanel.Children.Add(children);

        IsRCMenuOpened = false;
        IsRCActionFormOpened = true;

        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.EjectTicket);
    }, commandDescription: "Eject ticket.");

    public virtual ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () =>
        {
            return;
        },
        commandDescription: "Execute action.");

    public virtual ICommand MonthlyPassCommand => new ErrorHandlingDelegateCommand(
        executeMethod: () =>
        {
            return;
        },
        commandDescription: "Monthly Pass.");

    protected virtual void Dispose(bool disposing)
    {

    }

    /// <summary>
    /// Calls the virtual overload with true, so subclasses release their resources by overriding
    /// Dispose(bool); the base version does nothing.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
    }
}
