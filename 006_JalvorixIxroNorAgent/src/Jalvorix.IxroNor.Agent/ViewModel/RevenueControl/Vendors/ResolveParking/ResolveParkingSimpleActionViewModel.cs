/*
 * Holds one parking-resolution action chosen for a lane, together with the state the view binds
 * to: busy flag, gate status and result visibility. Applying the action calls ExecuteCommand with
 * the command's display name. A gate-status action puts the returned status into GateStatus, and
 * any other action only logs on success. Gate-status actions start running as soon as the view
 * model is built. GetRevenueControlCommandParams builds the parameters from the lane's facility
 * code and the selected command, and it needs an action to be selected.
 */
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;

internal class ResolveParkingSimpleActionViewModel : BaseActionViewModel
{
    private readonly Lane _lane;
    private bool _isExecuting;
    private ResolveParkingSpecificAction? _selectedAction;
    private string? _gateStatus;
    private bool _isResultVisible;
    /// <summary>
    /// When the mapping has no entry for the command, the enum's own name is shown instead, and
    /// "unknown" is shown when no action is selected.
    /// </summary>
    public override string CommandDisplayName => 
        _selectedAction != null && ResolveParkingCommandMapping.ActionToDisplayName.TryGetValue(_selectedAction.Command, out var displayName) 
            ? displayName 
            : _selectedAction?.Command.ToString() 
              ?? "unknown";

    public bool IsExecuting
    {
        get => _isExecuting;
        set
        {
            _isExecuting = value;
            OnPropertyChanged(nameof(IsExecuting));
        }
    }

    public ResolveParkingSpecificAction? SelectedAction
    {
        get => _selectedAction;
        set
        {
            _selectedAction = value;
            OnPropertyChanged(nameof(SelectedAction));
        }
    }

    public string? GateStatus
    {
        get => _gateStatus;
        set
        {
            _gateStatus = value;
            OnPropertyChanged(nameof(GateStatus));
        }
    }

    public bool IsResultVisible
    {
        get => _isResultVisible;
        set
        {
            _isResultVisible = value;
            OnPropertyChanged(nameof(IsResultVisible));
        }
    }

    /// <summary>
    /// Each read of this property builds a new command object. The command is enabled only while
    /// SelectedAction is non-null, and ObservesProperty re-checks that condition when
    /// SelectedAction changes.
    /// </summary>
    public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(
        async () => await OnApplyCommand(),
        () => SelectedAction != null,
        CommandDisplayName)
        .ObservesProperty(() => SelectedAction);

    public ResolveParkingSimpleActionViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        ResolveParkingSpecificAction selectedAction,
        Lane lane,
        ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _lane = lane;
        SelectedAction = selectedAction;
        
        // Gate status starts fetching during construction and its result area is shown at once.
        // The task is not awaited, so the constructor returns before the status arrives.
        if (selectedAction.Command == ResolveParkingCommand.GateStatus)
        {
            IsResultVisible = true;
            OnApplyCommand().ConfigureAwait(false);
        }
    }

    private async Task OnApplyCommand()
    {
        // Validation errors stop execution before any busy state is set.
        if (HasErrors)
            return;
        
        if (_selectedAction == null)
            return;
       
        try
        {
            // The finally block clears this flag even when ExecuteCommand throws, so the view
            // never stays stuck in the busy state.
            IsExecuting = true;
            
            if (SelectedAction != null)
            {
                if (SelectedAction.Command == ResolveParkingCommand.GateStatus)
                {
                    var result = await ExecuteCommand<ExecuteActionRequest, ResolveParkingGateStatusResponse>(commandName: CommandDisplayName);
                    // On a failed or null result GateStatus keeps its previous value.
                    if (result is { Success: true})
                    {
                        GateStatus = result.Data.Status;
                    }
                }
                else
                {
                    var result = await ExecuteCommand<ExecuteActionRequest, ResolveParkingExecuteActionResponse>(commandName: CommandDisplayName);
                    if (result is { Success: true})
                    {
                        // A success is logged only when it has response content or a message, so a
                        // success with both empty writes nothing.
                        if (!string.IsNullOrEmpty(result.ResponseContent) || !string.IsNullOrEmpty(result.Message))
                        {
                            _logger.LogInformation("ResolveParking action '{Action}' executed successfully on lane '{LaneName}'", SelectedAction.Command, _lane.Id);
                        }
                    }
                }
            }
        }
        finally
        {
            IsExecuting = false;
        }
    }

    /// <summary>
    /// Throws when no action is selected instead of building parameters without a command. The
    /// lane's FacilityLaneCode is sent as AppGateGuid.
    /// </summary>
    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        if (SelectedAction == null)
        {
            throw new InvalidOperationException("Action should be selected.");
        }
        
        return new ResolveParkingExecuteActionCommandParams
        {
            AppGateGuid = _lane.FacilityLaneCode,
            Command = SelectedAction.Command,
        };
    }
}
