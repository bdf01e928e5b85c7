/*
 * Builds the list of IP Parking actions shown to an operator, and swaps the revenue control action
 * panel to a control for whichever action is chosen. The constructor starts a background task that
 * awaits the injected loading task. It wraps each returned action in an IPParkingCommandViewModel
 * with a display name and a command, then publishes the result through Actions. Choosing Recent
 * History shows an IPParkingRecentHistoryUserControl, and any other action shows an
 * IPParkingSimpleActionUserControl. Each opened control gets a back action that puts back the
 * panel child saved before the swap. UserControl must be set before any command runs, because
 * every command reaches the panel through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking
{
    internal class IPParkingActionViewModel :
        BaseActionViewModel
    {
        /// <summary>
        /// Injected by the caller and awaited once, inside the constructor's background task; its
        /// result decides which actions appear.
        /// </summary>
        private readonly Task<List<IPParkingSpecificAction>> _loadActionsTask;
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly IIPParkingCommandService _ipParkingCommandService;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Handed unchanged to every child view model that an action opens.
        /// </summary>
        private readonly Lane _lane;
        private bool _isLoadingActions;
        private bool _isExecuting;

        public override string CommandDisplayName => "Execute action.";
        public Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign.RevenueControl UserControl { get; set; }


        /// <summary>
        /// Display names for known commands; any command missing here falls back to its enum name
        /// passed through SplitByCaps.
        /// </summary>
        private readonly Dictionary<IPParkingCommand, string> _nameMapping = new()
        {
            [IPParkingCommand.GetParkerInfo] = "Parker Info",
            [IPParkingCommand.GetFacilities] = "Facilities",
            [IPParkingCommand.GetTerminals] = "Terminals",
            [IPParkingCommand.AssistedPassage] = "Assisted Passage",
            [IPParkingCommand.ActivateTerminal] = "Activate Terminal",
            [IPParkingCommand.DeactivateTerminal] = "Deactivate Terminal",
            [IPParkingCommand.RecentHistory] = "Recent History"
        };

        /// <summary>
        /// True from construction until the loading task finishes, whether it succeeds or throws;
        /// the finally block clears it on the UI dispatcher.
        /// </summary>
        public bool IsLoadingActions
        {
            get => _isLoadingActions;
            set
            {
                _isLoadingActions = value;
                OnPropertyChanged(nameof(IsLoadingActions));
            }
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged(nameof(IsExecuting));
            }
        }

        private IPParkingSpecificAction _selectedAction;

        public IPParkingSpecificAction SelectedAction
        {
            get => _selectedAction;
            set { _selectedAction = value; OnPropertyChanged(nameof(SelectedAction)); }
        }

        private List<IPParkingCommandViewModel> _actions;

        /// <summary>
        /// The list is replaced whole rather than edited, because a plain List raises no collection
        /// events and only this setter's notification refreshes bindings.
        /// </summary>
        public List<IPParkingCommandViewModel> Actions
        {
            get => _actions;
            set { _actions = value; OnPropertyChanged(nameof(Actions)); }
        }

        /// <summary>
        /// Null because this view model runs nothing itself; each entry in Actions carries its own
        /// command.
        /// </summary>
        public override ICommand ApplyCommand => null;

        public IPParkingActionViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            Task<List<IPParkingSpecificAction>> loadActionsTask,
            Lane lane,
            ILogger logger,
            IAutofillingDataPublisher autofillingDataPublisher,
            IIPParkingCommandService ipParkingCommandService,
            IAuthenticationService authenticationService)
            : base(revenueControlClient,
                revenueControlSettings,
                wpfNotifications,
                logger)
        {
            _analyticsTracker = analyticsTracker;
            _loadActionsTask = loadActionsTask;
            _autofillingDataPublisher = autofillingDataPublisher;
            _lane = lane;
            _ipParkingCommandService = ipParkingCommandService;
            _authenticationService = authenticationService;
            // Starts empty so bindings see a non-null list while loading is in progress.
            Actions = [];

            IsLoadingActions = true;
            // The async lambda is started but not awaited, so the constructor returns at once and
            // Actions fills in later.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var result = await _loadActionsTask;
                    // A null result leaves Actions as the empty list set above.
                    if (result != null)
                    {
                        var actions = new List<IPParkingCommandViewModel>();
                        foreach (var action in result)
                        {
                            IPParkingCommandViewModel actionViewModel;
                            if (action.Command == IPParkingCommand.RecentHistory)
                            {
                                // Recent History gets a dedicated control; its command is built
                                // without the descriptive name that the other branch passes.
                                actionViewModel = new IPParkingCommandViewModel(_nameMapping.TryGetValue(action.Command, out var name) ? name : action.Command.ToString().SplitByCaps(), new ErrorHandlingDelegateCommand(() =>
                                    {
                                        // Only the panel's first child is saved before clearing;
                                        // the back action re-adds that single element.
                                        var savedControl = UserControl.ActionControlPanel.Children.Cast<UIElement>().FirstOrDefault();
                                        UserControl.ActionControlPanel.Children.Clear();
                                        // A fresh history view model is created on every click, so
                                        // results from an earlier opening are not kept.
                                        var ipParkingRecentHistoryUserControl = new IPParkingRecentHistoryUserControl() { DataContext = new IPParkingRecentHistoryViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, _lane, _logger, _ipParkingCommandService) { BackCommandAction = () =>
                                        {
                                            UserControl.ActionControlPanel.Children.Clear();
                                            UserControl.ActionControlPanel.Children.Add(savedControl);
                                        } }
                                        };
                                        UserControl.ActionControlPanel.Children.Add(ipParkingRecentHistoryUserControl);
                                        // Counts the opening as an ExecuteAction form open, the
                                        // same as the other branch.
                                        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
                                    }),
                                    action);
                            }
                            else
                            {
                                var name = _nameMapping.TryGetValue(action.Command, out var mappedName)
                                    ? mappedName
                                    : action.Command.ToString().SplitByCaps();

                                // The lambda captures this iteration's action; a foreach variable
                                // is new on each pass, so each command opens the control for its
                                // own action.
                                Action commandAction = () =>
                                    {
                                        var savedControl = UserControl.ActionControlPanel.Children.Cast<UIElement>().FirstOrDefault();
                                        UserControl.ActionControlPanel.Children.Clear();

                                        // The simple action control receives the chosen action,
                                        // along with the autofilling publisher and authentication
                                        // service that the history control does not get.
                                        var revenueControlUserControl = new IPParkingSimpleActionUserControl
                                        {
                                            DataContext = new IPParkingSimpleActionViewModel(
                                                _revenueControlClient,
                                                _revenueControlSettings,
                                                _analyticsTracker,
                                                _wpfNotifications,
                                                action,
                                                _lane,
                                                _logger,
                                                _autofillingDataPublisher,
                                                _authenticationService)
                                            {
                                                BackCommandAction = () =>
                                                {
                                                    UserControl.ActionControlPanel.Children.Clear();
                                                    UserControl.ActionControlPanel.Children.Add(savedControl);
                                                },
                                            }
                                        };
                                        UserControl.ActionControlPanel.Children.Add(revenueControlUserControl);
                                        _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
                                    };

                                // The label given to ErrorHandlingDelegateCommand names the
                                // command, for example "Execute Action GetTerminals".
                                actionViewModel = new IPParkingCommandViewModel(
                                    name,
                                    new ErrorHandlingDelegateCommand(commandAction, $"Execute Action {action?.Command}"),
                                    action);
                            }
                            actions.Add(actionViewModel);
                        }

                        // This assignment runs on the background task's thread, unlike
                        // IsLoadingActions, which is set through the dispatcher.
                        Actions = actions;
                    }
                }
                finally
                {
                    // Runs in finally so the loading flag drops even when awaiting the loading
                    // task throws; Invoke blocks until the UI thread has applied it.
                    Application.Current.Dispatcher.Invoke(() => { IsLoadingActions = false; });
                }
            });
        }

        /// <summary>
        /// Returns null; this screen builds no command parameters, since each child view model
        /// handles its own action.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            return null;
        }
    }

    /// <summary>
    /// A name/value pair; only Value raises change notification, so Name must be set before the
    /// item is bound.
    /// </summary>
    public class IPParkingParameterViewModel : ViewModelBase
    {
        public string Name { get; set; }

        private string _value;

        public string Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }
    }

    /// <summary>
    /// A read-only row for the action list: the label, the command that opens the action's control,
    /// and the source action; all setters are private.
    /// </summary>
    public class IPParkingCommandViewModel
    {
        public string Name { get; private set; }

        public ICommand Action { get; private set; }

        public IPParkingSpecificAction IPParkingSpecificAction { get; private set; }

        public IPParkingCommandViewModel(string name, ICommand action, IPParkingSpecificAction ipParkingSpecificAction)
        {
            Name = name;
            Action = action;
            IPParkingSpecificAction = ipParkingSpecificAction;
        }
    }
}
