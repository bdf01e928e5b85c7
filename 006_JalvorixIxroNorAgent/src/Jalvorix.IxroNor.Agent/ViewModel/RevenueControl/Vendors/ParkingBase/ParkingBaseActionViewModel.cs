/*
 * Backs the ParkingBase action panel: the view model awaits an injected task of vendor actions,
 * shows them as a list, and lets the user run a selected action with editable parameters. The
 * constructor starts a background task that awaits the action list and wraps each action in a
 * command view model. Each such command swaps the panel's content for a simple-action control, and
 * that control's back command puts the earlier content back. Choosing SelectedAction rebuilds the
 * parameter rows, and the apply command passes the chosen command to the base class's
 * ExecuteCommand. GetRevenueControlCommandParams packs the selected command and the current
 * parameter values into a dictionary.
 */
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase
{
    public class ParkingBaseActionViewModel : BaseActionViewModel
    {
        /// <summary>
        /// The caller supplies this task and it is awaited once, in the constructor; if it yields
        /// null, Actions stays the empty list set there.
        /// </summary>
        private readonly Task<List<ParkingBaseSpecificAction>> _loadActionsTask;
        private readonly RevenueAnalyticsTracker _analyticsTracker;

        private readonly Model.Lane _lane;

        public override string CommandDisplayName => "Execute action";

        /// <summary>
        /// This is never assigned in this class, yet every per-action command reads its
        /// ActionControlPanel, so it must be set before the user clicks an action.
        /// </summary>
        public View.RevenueControl.Redesign.RevenueControl UserControl { get; set; }

        private bool _isLoadingActions;

        public bool IsLoadingActions
        {
            get => _isLoadingActions;
            set
            {
                _isLoadingActions = value;
                OnPropertyChanged(nameof(IsLoadingActions));
            }
        }

        private bool _isExecuting;

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged(nameof(IsExecuting));
            }
        }

        private ParkingBaseSpecificAction _selectedAction;

        public ParkingBaseSpecificAction SelectedAction
        {
            get => _selectedAction;
            set
            {
                _selectedAction = value;
                OnPropertyChanged(nameof(SelectedAction));

                // The setter does not compare values, so assigning any action, even the current
                // one, rebuilds ActionParameters and drops edited values.
                UpdateActionProperties();
            }
        }

        private List<ParkingBaseParameterViewModel> _actionParameters = new List<ParkingBaseParameterViewModel>();

        public List<ParkingBaseParameterViewModel> ActionParameters
        {
            get => _actionParameters;
            set
            {
                _actionParameters = value;
                OnPropertyChanged(nameof(ActionParameters));
            }
        }

        private List<ParkingBaseCommandViewModel> _actions;

        public List<ParkingBaseCommandViewModel> Actions
        {
            get => _actions;
            set
            {
                _actions = value;
                OnPropertyChanged(nameof(Actions));
            }
        }

        /// <summary>
        /// Each read of the property builds a new command; CanExecute needs a selected action and
        /// is re-queried when SelectedAction changes, and the description string takes
        /// SelectedAction as it is when the command is built.
        /// </summary>
        public override System.Windows.Input.ICommand ApplyCommand => new ErrorHandlingDelegateCommand(
                async () => { await OnApplyCommand(); },
                () => { return SelectedAction != null; },
                $"Execute ParkingBase action {SelectedAction}")
            .ObservesProperty(() => SelectedAction);

        public ParkingBaseActionViewModel(
            IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            Task<List<ParkingBaseSpecificAction>> loadActionsTask,
            Model.Lane lane,
            ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _loadActionsTask = loadActionsTask;
            _lane = lane;
            Actions = new List<ParkingBaseCommandViewModel>();
            ActionParameters = new List<ParkingBaseParameterViewModel>();
            // Stays true until the load finishes; the finally block below clears it even if the
            // load task throws.
            IsLoadingActions = true;
            // The constructor does not wait for this task, so it returns before any actions exist,
            // and Actions is later replaced as a whole list.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var actions = await _loadActionsTask;
                    if (actions != null)
                    {
                        Actions = actions.Select(action =>
                        {
                            // The label comes from the mapping table, for example Vend becomes
                            // "Vend Gate"; a command missing from the table falls back to its enum
                            // name passed through SplitByCaps.
                            var name = ParkingBaseCommandMapping.ActionToDisplayName.TryGetValue(action.Command, out var value)
                                ? value
                                : action.Command.ToString().SplitByCaps();

                            return new ParkingBaseCommandViewModel(name, new ErrorHandlingDelegateCommand(() =>
                                {
                                    // Only the first child is kept so the back command can restore
                                    // it; if the panel was empty this is null.
                                    var savedControl = UserControl.ActionControlPanel.Children.Cast<UIElement>().FirstOrDefault();
                                    UserControl.ActionControlPanel.Children.Clear();
                                    var userControl = new ParkingBaseSimpleActionUserControl();
                                    // The simple-action view model gets this view model's client,
                                    // settings, tracker, notifications service, logger and lane,
                                    // plus the one action the button was built for.
                                    userControl.DataContext = new ParkingBaseSimpleActionViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, action, _lane, _logger)
                                    {
                                        BackCommandAction = () =>
                                        {
                                            UserControl.ActionControlPanel.Children.Clear();
                                            UserControl.ActionControlPanel.Children.Add(savedControl);
                                        }
                                    };

                                    UserControl.ActionControlPanel.Children.Add(userControl);
                                    // An open of the execute-action form is recorded on every
                                    // click, not just the first.
                                    _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction, null);
                                }, null), action);
                        }).ToList();
                    }
                }
                finally
                {
                    // Goes through the dispatcher so the change notification is raised on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(() => IsLoadingActions = false);

                }
            });
        }

        /// <summary>
        /// With no selection, or a selection with null Parameters, the rows become an empty list;
        /// otherwise there is one row per key/value pair, starting with the supplied value.
        /// </summary>
        private void UpdateActionProperties()
        {
            if (_selectedAction?.Parameters == null)
            {
                ActionParameters = new List<ParkingBaseParameterViewModel>();
                return;
            }

            ActionParameters = _selectedAction.Parameters.Select(parameter => new ParkingBaseParameterViewModel
            {
                Name = parameter.Key,
                Value = parameter.Value,
            }).ToList();
        }

        private async Task OnApplyCommand()
        {
            if (_selectedAction == null)
                return;
            try
            {
                IsExecuting = true;
                // Sends no request object, the flag true and the command's enum name, and waits
                // for the base class's ExecuteCommand to return.
                var response = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(
                    null,
                    true,
                    _selectedAction?.Command.ToString());
                _ = response?.Success;
            }
            finally
            {
                // Cleared in finally so the busy state ends even when execution throws.
                IsExecuting = false;
            }
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            // The apply command cannot run without a selection, but this guard covers direct
            // callers.
            if (SelectedAction is null)
                throw new InvalidOperationException("Action should be selected.");

            return new ParkingBaseExecuteActionCommandParams()
            {
                Command = SelectedAction.Command,
                Parameters = ActionParameters.ToDictionary(p => p.Name, p => p.Value)
            };
        }
    }
}
