/*
 * Runs a single IPParking action chosen elsewhere and shows its result. Setting SelectedAction
 * rebuilds the editable parameter rows from the action's key/value parameters. Apply executes the
 * command through the base ExecuteCommand, and GetRevenueControlCommandParams packs those rows,
 * plus operator, reason and host entries, into the request parameters. Only a successful
 * GetParkerInfo reply with content is read further: it is deserialized, shown through ParkerInfo
 * and published for autofilling. IsExecuting is raised for the length of a run so the view can
 * show progress.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking
{
	internal class IPParkingSimpleActionViewModel : BaseActionViewModel
	{
		#region Fields
		/// <summary>
		/// Display names for the commands that have one; any other command falls back to its enum
		/// name in CommandDisplayName.
		/// </summary>
		private readonly Dictionary<IPParkingCommand, string> _nameMapping = new()
		{
			{ IPParkingCommand.GetParkerInfo, "Parker Info" },
            { IPParkingCommand.GetFacilities, "Facilities" },
			{IPParkingCommand.GetTerminals, "Terminals"},
            { IPParkingCommand.AssistedPassage, "Assisted Passage" },
            { IPParkingCommand.ActivateTerminal, "Activate Terminal" },
            { IPParkingCommand.DeactivateTerminal, "Deactivate Terminal" },
            { IPParkingCommand.RecentHistory, "Recent History" }
        };

        /// <summary>
        /// Only these four commands show a confirmation prompt; for every other command
        /// InformationMessage is null.
        /// </summary>
        private readonly Dictionary<IPParkingCommand, string> _informationMessageMapping = new()
        {
			{ IPParkingCommand.GetParkerInfo, "Press Confirm to get Parker Info" },
            { IPParkingCommand.AssistedPassage, "Press Confirm Assisted Passage" },
            { IPParkingCommand.ActivateTerminal, "Press Confirm to Activate Terminal" },
            { IPParkingCommand.DeactivateTerminal, "Press Confirm to Deactivate Terminal" }
        };

        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly IAuthenticationService _authenticationService;
        private readonly Lane _lane;
        private List<IPParkingParameterViewModel> _actionParameters = [];
        private bool _isExecuting;
        private IPParkingSpecificAction? _selectedAction;
        private IPParkingParkerInfo? _parkerInfo;
        #endregion

        public IPParkingSimpleActionViewModel(
            IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            IPParkingSpecificAction selectedAction,
            Lane lane,
            ILogger logger,
            IAutofillingDataPublisher autofillingDataPublisher,
            IAuthenticationService authenticationService
        ) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _lane = lane;
            _autofillingDataPublisher = autofillingDataPublisher;
            // Set before SelectedAction so the list is empty, not null, when the given action has
            // no parameters, since UpdateActionProperties then leaves it untouched.
            ActionParameters = [];
            SelectedAction = selectedAction;
            _authenticationService = authenticationService;
        }

        #region Properties

        /// <summary>
        /// Example: GetTerminals shows "Terminals", a command missing from the table shows its enum
        /// name, and with no action the text is "N/A".
        /// </summary>
        public override string CommandDisplayName => _selectedAction != null && _nameMapping.TryGetValue(_selectedAction.Command, out var action)
            ? action
            : _selectedAction?.Command.ToString() ?? "N/A";

        public bool IsExecuting
        {
            get => _isExecuting;
            set { _isExecuting = value; OnPropertyChanged(nameof(IsExecuting)); }
        }

        public IPParkingSpecificAction? SelectedAction
        {
            get => _selectedAction;
            set
            {
                _selectedAction = value; OnPropertyChanged(nameof(SelectedAction));
                // Rebuilding here keeps the parameter rows in step with whichever action is
                // current.
                UpdateActionProperties();
            }
        }

        public List<IPParkingParameterViewModel> ActionParameters
        {
            get => _actionParameters;
            set { _actionParameters = value; OnPropertyChanged(nameof(ActionParameters)); }
        }

        public IPParkingParkerInfo? ParkerInfo
        {
            get => _parkerInfo;
            // IsParkerInfoVisible is derived from this field, so its change is raised here too.
            set { _parkerInfo = value; OnPropertyChanged(nameof(ParkerInfo)); OnPropertyChanged(nameof(IsParkerInfoVisible)); }
        }

        public bool IsParkerInfoVisible => _parkerInfo != null;

        public string? InformationMessage => _selectedAction != null && _informationMessageMapping.TryGetValue(_selectedAction.Command, out var informationMessage)
            ? informationMessage
            : null;

        /// <summary>
        /// The command can run only while an action is selected, and ObservesProperty re-checks
        /// that whenever SelectedAction changes. A new command object is built on each read.
        /// </summary>
        public override ICommand ApplyCommand =>
            new ErrorHandlingDelegateCommand(async () =>
            {
                await OnApplyCommand();
            },
                () => { return SelectedAction != null; },
                CommandDisplayName
            ).ObservesProperty(() => SelectedAction);

        #endregion

        private void UpdateActionProperties()
        {
            // An action without parameters keeps the previous rows instead of clearing them.
            if (_selectedAction?.Parameters == null)
                return;

            ActionParameters = [.. _selectedAction.Parameters.Select(parameter => new IPParkingParameterViewModel
            {
                Name = parameter.Key,
                Value = parameter.Value
            })];
        }

        #region Methods
        private async Task OnApplyCommand()
        {
            // Cleared first so info from an earlier run is hidden while the new one executes, and
            // stays hidden if it fails or returns nothing.
            ParkerInfo = null;
            if(SelectedAction is null)
            {
                return;
            }
            try
            {
                IsExecuting = true;
                var response = await ExecuteCommand<ExecuteActionRequest, IPParkingExecuteActionResponse>(null, true, SelectedAction?.Command.ToString());
                // Reply content is parsed only for GetParkerInfo; replies to other commands are
                // not read here.
                if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
                {
                    if (SelectedAction != null && SelectedAction.Command == IPParkingCommand.GetParkerInfo)
                    {
                        ParkerInfo = JsonSerializer.Deserialize<IPParkingParkerInfo>(response.ResponseContent);
                        _autofillingDataPublisher.PublishIPParkingAutofilling(ParkerInfo);
                    }
                }
                // Recorded whether or not the command succeeded, but skipped if execution throws,
                // because only the finally block runs after an exception.
                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExecuteAction, new
                {
                    SelectedAction?.Command,
                    SelectedAction?.Parameters
                });
            }
            finally
            {
                // Placed in finally so the busy flag always drops, even when execution throws.
                IsExecuting = false;
            }
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            if (SelectedAction == null)
            {
                throw new InvalidOperationException("Action should be selected.");
            }
            // Null values become empty strings, and two rows with the same name make ToDictionary
            // throw ArgumentException.
            var parameters = ActionParameters.ToDictionary(p => p.Name, p => p.Value ?? string.Empty);
            // TryAdd keeps any Operator, Reason or HostAddress value already among the action's
            // own parameters; these defaults fill in only missing keys.
            parameters.TryAdd("Operator", _authenticationService.AuthInfo?.DisplayName ?? "N/A");
            parameters.TryAdd("Reason", "Action executed by call center agent via Jalvorix IxroNor app");
            parameters.TryAdd("HostAddress", _lane.FacilityLaneCode ?? string.Empty);

            return new IPParkingExecuteActionCommandParams
            {
                TerminalAddress = _lane.FacilityLaneCode,
                Command = SelectedAction.Command,
                Parameters = parameters
            };
        }
        #endregion
    }
}
