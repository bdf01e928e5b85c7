/*
 * Backs the AmanoOne action panel. The constructor awaits a supplied task of actions in the
 * background and wraps each action in an AmanoOneCommandViewModel. That wrapper's command swaps
 * the ActionControlPanel contents of UserControl for a use-credential or simple-action form, and
 * Back puts the previous child back. Separately, ApplyCommand sends the selected action through
 * the base ExecuteCommand and shows either a device-state-detail object or an image string.
 * GetRevenueControlCommandParams builds the request from SelectedAction, the lane's
 * FacilityLaneCode and ActionParameters, which are rebuilt each time SelectedAction changes.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.RevControl.Settings;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne
{
    internal class AmanoOneActionViewModel : BaseActionViewModel
    {
        /// <summary>
        /// Awaited once inside the constructor's background task. If it faults, Actions keeps its
        /// empty list, and the finally block there still clears IsLoadingActions.
        /// </summary>
        private readonly Task<List<AmanoOneSpecificAction>> _loadActionsTask;
        private readonly RevenueAnalyticsTracker _analyticsTracker;

        /// <summary>
        /// Supplies FacilityLaneCode as DeviceID in GetRevenueControlCommandParams and is handed to
        /// each child action view model.
        /// </summary>
        private readonly Lane _lane;

        /// <summary>
        /// Used here only to pass through to AmanoOneUseCredentialViewModel.
        /// </summary>
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        
        public override string CommandDisplayName => "Execute action";

        private bool _isLoadingActions;

        /// <summary>
        /// Must be assigned before any action command runs, because those commands read
        /// UserControl.ActionControlPanel directly.
        /// </summary>
        public Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign.RevenueControl UserControl { get; set; }

        /// <summary>
        /// True from construction until the loading task finishes; it is then reset through the UI
        /// dispatcher.
        /// </summary>
        public bool IsLoadingActions
        {
            get { return this._isLoadingActions; }
            set { this._isLoadingActions = value; this.OnPropertyChanged("IsLoadingActions"); }
        }

        private bool _isExecuting;
        /// <summary>
        /// True only while OnApplyCommand awaits ExecuteCommand; the finally block resets it even
        /// when the call throws.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            set { this._isExecuting = value; this.OnPropertyChanged("IsExecuting"); }
        }

        private AmanoOneSpecificAction _selectedAction;
        public AmanoOneSpecificAction SelectedAction
        {
            get => _selectedAction;
            set
            {
                _selectedAction = value;
                OnPropertyChanged("SelectedAction");
                // Rebuilding ActionParameters here keeps the editable parameter list in step with
                // the new selection; a null selection yields an empty list.
                UpdateActionProperties();
            }
        }
        /// <summary>
        /// Starts non-null so that ToDictionary in GetRevenueControlCommandParams has a list to
        /// work on before any selection is made.
        /// </summary>
        private List<AmanoOneParameterViewModel> _actionParameters = new List<AmanoOneParameterViewModel>();
        public List<AmanoOneParameterViewModel> ActionParameters
        {
            get => _actionParameters;
            set
            {
                _actionParameters = value;
                OnPropertyChanged("ActionParameters");
            }
        }

        private List<AmanoOneCommandViewModel> _actions;
        public List<AmanoOneCommandViewModel> Actions
        {
            get => _actions;
            set
            {
                _actions = value;
                OnPropertyChanged("Actions");
            }
        }

        private string _getImageResult;
        /// <summary>
        /// The setter also raises IsImageResultVisible, because that computed property has no
        /// setter of its own to announce changes.
        /// </summary>
        public string GetImageResult 
        { 
            get => _getImageResult; 
            set 
            { 
                _getImageResult = value; 
                OnPropertyChanged("GetImageResult");
                OnPropertyChanged("IsImageResultVisible");
            }
        }

        /// <summary>
        /// A null or "" result hides the image area; any other string shows it.
        /// </summary>
        public bool IsImageResultVisible => !string.IsNullOrEmpty(_getImageResult);

        private AmanoOneDSDResponse _dsdResult;
        public AmanoOneDSDResponse DSDResult 
        { 
            get => _dsdResult; 
            set 
            { 
                _dsdResult = value; 
                OnPropertyChanged("DSDResult");
                OnPropertyChanged("IsDSDResultVisible");
            }
        }

        /// <summary>
        /// Visible exactly when a device-state-detail response has been stored; OnApplyCommand
        /// clears it before each run.
        /// </summary>
        public bool IsDSDResultVisible => _dsdResult != null;

        /// <summary>
        /// Each read builds a new command. CanExecute needs a selected action, and ObservesProperty
        /// re-queries it when SelectedAction changes. The description string is interpolated at
        /// read time, so it names whichever action is selected at that moment.
        /// </summary>
        public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(
            async () => await OnApplyCommand(), () => this.SelectedAction != null, $"Execute AmanoOne action {SelectedAction}")
            .ObservesProperty(() => SelectedAction);

        private async Task OnApplyCommand()
        {
            // Both results are cleared first, so output from the previous action does not linger
            // if this run fails or returns a different command.
            this.GetImageResult = null;
            this.DSDResult = null;
            if (SelectedAction != null)
            {
                try
                {
                    this.IsExecuting = true;
                    var res = await base.ExecuteCommand<ExecuteActionRequest, AmanoOneExecuteActionResponse>(null, true, this.SelectedAction?.Command.ToString());
                    // SelectedAction is checked again because it can change while the call is
                    // awaited. A missing, unsuccessful or empty response leaves both results
                    // cleared.
                    if (res != null && res.Success && !String.IsNullOrEmpty(res.ResponseContent) && this.SelectedAction != null)
                    {
                        // Only DeviceStateDetail and GetImage produce displayed output and an
                        // analytics event; any other command finishes here with nothing shown.
                        if (this.SelectedAction.Command == AmanoOneCommand.DeviceStateDetail)
                        {
                            this.DSDResult = JsonSerializer.Deserialize<AmanoOneDSDResponse>(res.ResponseContent);
                            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceStateDetail,
                                new
                                {
                                    Command = SelectedAction?.Command,
                                    Paremeters = SelectedAction?.Parameters
                                });
                        }

                        else if (this.SelectedAction.Command == AmanoOneCommand.GetImage)
                        {
                            // Trim strips double-quote characters from both ends; for example, the
                            // content "abc" wrapped in quotes becomes abc. The stored value then
                            // makes IsImageResultVisible true unless nothing remains.
                            this.GetImageResult = res.ResponseContent?.Trim('"');
                            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionGetImage,
                                new
                                {
                                    Command = SelectedAction?.Command,
                                    Paremeters = SelectedAction?.Parameters
                                });
                        }
                    }
                }
                finally
                {
                    this.IsExecuting = false;
                }
            }
        }

        /// <summary>
        /// Returns right away; the action list fills in later from the background task started
        /// below.
        /// </summary>
        public AmanoOneActionViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, Task<List<AmanoOneSpecificAction>> loadActionsTask,
            IAutofillingDataPublisher autofillingDataPublisher,
            Lane lane,
            ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _loadActionsTask = loadActionsTask;

            _autofillingDataPublisher = autofillingDataPublisher;
            _lane = lane;

            // Empty lists and the loading flag are set before the task starts, so bindings never
            // see null collections.
            Actions = new List<AmanoOneCommandViewModel>();
            this.ActionParameters = new List<AmanoOneParameterViewModel>();
            this.IsLoadingActions = true;
            // StartNew with an async lambda returns a Task<Task> that is not stored. The
            // constructor therefore does not wait, and exceptions inside are not surfaced to the
            // caller; only the finally block's reset is guaranteed.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var actions = await _loadActionsTask;
                    // A null result leaves Actions as the empty list set above.
                    if (actions != null)
                    {
                        List<AmanoOneCommandViewModel> actionsViewModel = new List<AmanoOneCommandViewModel>();
                        foreach (var action in actions)
                        {
                            AmanoOneCommandViewModel viewModel;
                            // UseCredential opens its own credential form; every other command
                            // opens the generic simple-action form, which is built from the action
                            // itself.
                            if (action.Command == AmanoOneCommand.UseCredential)
                            {
                                // The label comes from AmanoOneCommandMapping when the command is
                                // listed, and otherwise from the enum name passed through
                                // SplitByCaps.
                                viewModel = new AmanoOneCommandViewModel(
                                            AmanoOneCommandMapping.ActionToDisplayName.TryGetValue(action.Command, out var displayName)
                                                ? displayName
                                                : action.Command.ToString().SplitByCaps(),
                                            new ErrorHandlingDelegateCommand(() =>
                                            {
                                                // Only the first child currently in the panel is
                                                // kept for Back to restore; Clear drops the others.
                                                UIElement savedControl = UserControl.ActionControlPanel.Children.Cast<UIElement>().FirstOrDefault();
                                                UserControl.ActionControlPanel.Children.Clear();
                                                var childControl = new Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign.AmanoOneUseCredentialUserControl();
                                                // The child view model shares this view model's
                                                // client, settings, tracker, notifications,
                                                // publisher, lane and logger.
                                                childControl.DataContext = new AmanoOneUseCredentialViewModel(this._revenueControlClient, this._revenueControlSettings,
                                                                this._analyticsTracker, this._wpfNotifications, this._autofillingDataPublisher, _lane, _logger)
                                                {
                                                    BackCommandAction = () =>
                                                    {
                                                        UserControl.ActionControlPanel.Children.Clear();
                                                        UserControl.ActionControlPanel.Children.Add(savedControl);
                                                    }
                                                };
                                                UserControl.ActionControlPanel.Children.Add(childControl);
                                                _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction, null);
                                            }), action);
                            }
                            else
                            {
                                viewModel = new AmanoOneCommandViewModel(
                                                            AmanoOneCommandMapping.ActionToDisplayName.TryGetValue(action.Command, out var displayName)
                                                                ? displayName
                                                                : action.Command.ToString().SplitByCaps(),
                                                            new ErrorHandlingDelegateCommand(() =>
                                                            {
                                                                UIElement savedControl = UserControl.ActionControlPanel.Children.Cast<UIElement>().FirstOrDefault();
                                                                UserControl.ActionControlPanel.Children.Clear();
                                                                var childControl = new Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign.AmanoOneSimpleActionUserControl();
                                                                // Each foreach iteration has its own action
                                                                // variable, so every command opens the form for its
                                                                // own action, not the last one in the list.
                                                                childControl.DataContext = new AmanoOneSimpleActionViewModel(this._revenueControlClient, this._revenueControlSettings,
                                                                                this._analyticsTracker, this._wpfNotifications, action, _lane, _logger)
                                                                {
                                                                    BackCommandAction = () =>
                                                                    {
                                                                        UserControl.ActionControlPanel.Children.Clear();
                                                                        UserControl.ActionControlPanel.Children.Add(savedControl);
                                                                    }
                                                                };
                                                                UserControl.ActionControlPanel.Children.Add(childControl);
                                                                _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction, null);
                                                            }), action);
                            }
                            actionsViewModel.Add(viewModel);
                        }
                        // The list is replaced as a whole, so a single Actions change notification
                        // refreshes the binding. The assignment is made from the background task.
                        Actions = actionsViewModel;
                    }
                }
                finally
                {
                    // Invoke runs the reset on the UI thread and blocks the background task until
                    // it has been applied.
                    Application.Current.Dispatcher.Invoke(() => this.IsLoadingActions = false);
                }
            });
        }

        /// <summary>
        /// Copies each key/value pair of the selected action's Parameters into a new parameter view
        /// model, so editing Value changes the copies and not the action's own pairs.
        /// </summary>
        private void UpdateActionProperties()
        {
            if (_selectedAction?.Parameters == null)
            {
                this.ActionParameters = new List<AmanoOneParameterViewModel>();
                return;
            }
            this.ActionParameters = _selectedAction.Parameters.Select(parameter => new AmanoOneParameterViewModel()
            {
                Name = parameter.Key,
                Value = parameter.Value
            }).ToList();
        }

        /// <summary>
        /// Throws if nothing is selected. ToDictionary throws ArgumentException if two parameters
        /// share a Name, and edited values are sent as they currently stand.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            if (SelectedAction == null)
            {
                throw new InvalidOperationException("Action should be selected.");
            }
            return new AmanoOneExecuteActionCommandParams()
            {
                DeviceID = _lane.FacilityLaneCode,
                Command = SelectedAction.Command,
                Parameters = ActionParameters.ToDictionary(p => p.Name, p => p.Value)
            };
        }
    }

    /// <summary>
    /// Validates a single named parameter value through IDataErrorInfo. Validation stays off until
    /// Value has once been set non-empty, so an empty field does not show an error at first. For
    /// example, starting empty gives no error, while setting "x" and then "" gives "Parameter
    /// should be non empty."
    /// </summary>
    public class AmanoOneParameterViewModel : ViewModelBase, IDataErrorInfo
    {
        public bool IsValidationEnabled { get; set; }
        public string Name { get; set; }

        private string _value;

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                this._value = value;
                // Once enabled, validation is never switched off again; an object initializer that
                // supplies a non-empty value enables it at creation.
                if (!string.IsNullOrEmpty(this._value))
                {
                    this.IsValidationEnabled = true;
                }
                this.OnPropertyChanged("Value");
                // HasErrors is raised as well, because it is computed from the indexer and would
                // not otherwise refresh.
                this.OnPropertyChanged(nameof(this.HasErrors));

            }
        }

        public string this[string columnName]
        {
            get
            {
                // Returns no error at all while validation is disabled, whatever the column.
                if (!this.IsValidationEnabled)
                {
                    return string.Empty;
                }
                var result = string.Empty;
                // Value is the only validated column; any other name yields an empty string.
                if (columnName == "Value")
                {
                    if (string.IsNullOrEmpty(this.Value)) result = "Parameter should be non empty.";
                }
                return result;
            }
        }

        public string Error => GetErrors();

        public bool HasErrors => !string.IsNullOrEmpty(this.Error);

        /// <summary>
        /// Wraps the single Value error in an array; the entry is empty when Value is valid or
        /// validation is off.
        /// </summary>
        public string[] ValidateProps => new[] { this["Value"] };

        protected virtual string GetErrors()
        {
            return this["Value"];
        }
    }

    /// <summary>
    /// Pairs a display label and the command that opens the action's form with the source action,
    /// for binding in the action list.
    /// </summary>
    public class AmanoOneCommandViewModel
    {
        public string Name { get; private set; }
        public ICommand Action { get; private set;}
        public AmanoOneSpecificAction AmanoOneSpecificAction { get; private set; }

        public AmanoOneCommandViewModel(string name, ICommand action, AmanoOneSpecificAction amanoOneSpecificAction)
        {
            Name = name;
            Action = action;
            this.AmanoOneSpecificAction = amanoOneSpecificAction;
        }
    }

    /// <summary>
    /// Commands missing from this table fall back to their SplitByCaps name. CycleDeviceGate is
    /// labelled "Vend", while the Vend command is labelled "Open Door".
    /// </summary>
    internal static class AmanoOneCommandMapping
    {
        internal static Dictionary<AmanoOneCommand, string> ActionToDisplayName = new Dictionary<AmanoOneCommand, string>()
        {
            { AmanoOneCommand.GetFacilities, "Get Facilities" },
            { AmanoOneCommand.UseCredential, "Entry Ticket ID" },
            { AmanoOneCommand.CycleDeviceGate, "Vend" },
            { AmanoOneCommand.GetImage, "Show Lane Display" },
            { AmanoOneCommand.DeviceStateDetail, "Lane Status" },
            { AmanoOneCommand.ChangeStatus, "Change Status" },
            { AmanoOneCommand.Vend, "Open Door" },
            { AmanoOneCommand.ReCall, "Re Call" }
        };
    }
}
