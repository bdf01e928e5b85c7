/*
 * Runs one vendor-specific device action on a lane and shows its result. When an action is set,
 * its parameters are copied into editable parameter view models. ApplyCommand checks those
 * parameters for errors, then sends the action with the lane's device code and the edited values.
 * A successful DeviceStateDetail response is deserialized into DSDResult, and a GetImage response
 * is stored as GetImageResult. Each of those two outcomes is also recorded in analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne
{
    internal class AmanoOneSimpleActionViewModel: BaseActionViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly Lane _lane;

        /// <summary>
        /// Uses the mapped display name when the mapping has one. Otherwise it falls back to the
        /// enum name, for example GetImage gives "GetImage", and to "unknown" when no action is
        /// set.
        /// </summary>
        public override string CommandDisplayName => _selectedAction != null && AmanoOneCommandMapping.ActionToDisplayName.TryGetValue(_selectedAction.Command, out var commandName)
            ? commandName
            : _selectedAction?.Command.ToString() ?? "unknown";

        private bool _isExecuting;
        private AmanoOneSpecificAction? _selectedAction;
        private string? _getImageResult;
        private AmanoOneDSDResponse? _dsdResult;

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged(nameof(IsExecuting));
            }
        }

        public AmanoOneSpecificAction? SelectedAction
        {
            get => _selectedAction;
            // Changing the action rebuilds ActionParameters from the new action's parameters.
            set
            {
                _selectedAction = value;
                OnPropertyChanged(nameof(SelectedAction));

                UpdateActionProperties();
            }
        }

        private List<AmanoOneParameterViewModel> _actionParameters = new();

        public List<AmanoOneParameterViewModel> ActionParameters
        {
            get => _actionParameters;
            set
            {
                _actionParameters = value;
                OnPropertyChanged(nameof(ActionParameters));
            }
        }

        public string? GetImageResult
        {
            get => _getImageResult;
            set
            {
                _getImageResult = value;
                OnPropertyChanged(nameof(GetImageResult));
                OnPropertyChanged(nameof(IsImageResultVisible));
            }
        }

        public bool IsImageResultVisible => !string.IsNullOrEmpty(_getImageResult);

        public AmanoOneDSDResponse? DSDResult
        {
            get => _dsdResult;
            set
            {
                _dsdResult = value;
                OnPropertyChanged(nameof(DSDResult));
                OnPropertyChanged(nameof(IsDSDResultVisible));
            }
        }

        public bool IsDSDResultVisible => _dsdResult != null;

        /// <summary>
        /// Ignores IsValidationEnabled. This is true whenever any single parameter reports an
        /// error.
        /// </summary>
        public override bool HasErrors => ActionParameters.Any(ap => ap.HasErrors);

        /// <summary>
        /// ObservesProperty re-checks can-execute whenever SelectedAction changes, so the button is
        /// enabled only while an action is set.
        /// </summary>
        public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(
                async () => await OnValidateCommand(),
                () => SelectedAction != null,
                CommandDisplayName)
            .ObservesProperty(() => SelectedAction);

        public AmanoOneSimpleActionViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            AmanoOneSpecificAction selectedAction,
            Lane lane,
            ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _lane = lane;
            // Set before SelectedAction so the list is never null, even when the action has no
            // parameters.
            ActionParameters = new List<AmanoOneParameterViewModel>();
            SelectedAction = selectedAction;
        }

        private void UpdateActionProperties()
        {
            // With no parameters the previous list is kept and not replaced by an empty one.
            if (_selectedAction?.Parameters == null) return;

            // Each key/value pair becomes one editable parameter row holding the same name and
            // value.
            ActionParameters = _selectedAction.Parameters!
                .Select(parameter => new AmanoOneParameterViewModel { Name = parameter.Key, Value = parameter.Value })
                .ToList();
        }

        private async Task OnValidateCommand()
        {
            // Returns silently on invalid parameters, so neither earlier results nor the executing
            // flag change.
            if (HasErrors)
                return;

            // Clears earlier results before the request, so a failed or different action does not
            // leave a stale image or state detail on screen.
            GetImageResult = null;
            DSDResult = null;

            if (_selectedAction == null)
                return;

            try
            {
                IsExecuting = true;

                var response = await ExecuteCommand<ExecuteActionRequest, AmanoOneExecuteActionResponse>(commandName: CommandDisplayName);
                // Requires a successful response with non-empty content. Other commands succeed
                // without showing a result or recording analytics.
                if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent) && SelectedAction!=null)
                {
                    if (SelectedAction.Command == AmanoOneCommand.DeviceStateDetail)
                    {
                        // JsonSerializer throws on malformed content, and that exception leaves
                        // through finally. A JSON null literal gives a null DSDResult.
                        DSDResult = JsonSerializer.Deserialize<AmanoOneDSDResponse>(response.ResponseContent);
                        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceStateDetail, new { SelectedAction?.Command, SelectedAction?.Parameters });
                    }
                    else if (SelectedAction.Command == AmanoOneCommand.GetImage)
                    {
                        // Removes surrounding double quotes, so the JSON string "\"abc\"" becomes
                        // abc.
                        GetImageResult = response.ResponseContent?.Trim('\"');
                        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionGetImage, new { SelectedAction?.Command, SelectedAction?.Parameters });
                    }
                }
            }
            finally
            {
                // Runs even when the request or deserialization throws, so the flag never stays
                // on.
                IsExecuting = false;
            }
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            // Throws InvalidOperationException when no action is set. The ApplyCommand predicate
            // keeps the button disabled in that state.
            if (SelectedAction == null) throw new InvalidOperationException("Action should be selected.");

            // ToDictionary throws if two parameter rows share a Name.
            return new AmanoOneExecuteActionCommandParams
            {
                DeviceID = _lane.FacilityLaneCode,
                Command = SelectedAction!.Command,
                Parameters = ActionParameters.ToDictionary(p => p.Name, p => p.Value)
            };
        }
    }
}
