/*
 * Lets the user pick a Dataparc lane action, choose a value for each of its multi-valued
 * properties, and run it through the revenue control base view model. The lane arrives as a task.
 * The constructor awaits it in the background and publishes its action list on the UI dispatcher.
 * Setting SelectedAction rebuilds ActionProperties. The apply command runs OnApplyCommand, and
 * GetRevenueControlCommandParams turns the selected action and the chosen property values into
 * request parameters.
 */
using System.Windows;
using Jalvorix.IxroNor.Agent.Model.Dataparks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Dataparc;

internal class DataparcActionViewModel : BaseActionViewModel
{
    /// <summary>
    /// Completes with the lane whose Actions fill the picker; if it completes with null, Actions
    /// stays as the empty list set in the constructor.
    /// </summary>
    private readonly Task<DataparkLane> _laneLoadTask;
    public override string CommandDisplayName => "Execute action.";
    
    public bool IsLoadingActions { get; private set; }
    public bool IsExecuting { get; private set; }
    
    public List<DataparkAction> Actions { get; private set; }
    private DataparkAction? _selectedAction;
    public DataparkAction? SelectedAction
    {
        get => _selectedAction;
        // Every assignment, even of the same value, rebuilds ActionProperties so the property
        // pickers follow the current action.
        set
        {
            _selectedAction = value;
            OnPropertyChanged();
            UpdateActionProperties();
        }
    }
    
    public List<DataparcPropertyViewModel> ActionProperties { get; private set; }
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    /// <summary>
    /// A new command is built on each read. ObservesProperty re-queries the can-execute check when
    /// SelectedAction changes, and the description text is captured from SelectedAction when the
    /// command is built.
    /// </summary>
    public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        await OnApplyCommand();
    },
    () => SelectedAction!=null, 
        $"Execute action {SelectedAction}").ObservesProperty(()=>SelectedAction);
    
    public DataparcActionViewModel(IRevenueControlClient revenueControlClient, 
        RevenueControlSettings revenueControlSettings, 
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Task<DataparkLane?> laneLoadTask,
        ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _laneLoadTask = laneLoadTask;
        Actions = new List<DataparkAction>();
        ActionProperties = new List<DataparcPropertyViewModel>();
        IsLoadingActions = true;
        // The lane is awaited off the constructor so construction does not wait on it;
        // IsLoadingActions stays true until the finally block runs, whether the task returns a
        // lane, returns null or throws.
        Task.Factory.StartNew(async () =>
        {
            try
            {
                var dataparkLane = await _laneLoadTask;
                if(dataparkLane != null)
                    Actions = dataparkLane.Actions;
            }
            finally
            {
                // Notifications are raised through the UI dispatcher because this block runs on a
                // pool thread started by Task.Factory.StartNew.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsLoadingActions = false;
                    OnPropertyChanged(nameof(IsLoadingActions));
                    OnPropertyChanged(nameof(Actions));
                });
            }
        });
    }

    private void UpdateActionProperties()
    {
        // No selected action, or an action with null Properties, yields an empty list, clearing
        // pickers left from the previous action.
        if(_selectedAction?.Properties is null)
        {
            ActionProperties = new List<DataparcPropertyViewModel>();
            OnPropertyChanged(nameof(ActionProperties));
            return;
        }

        // Only properties with two or more values get a picker: a property with values [A] is
        // dropped, while [A, B] becomes a picker preselected to A.
        ActionProperties = _selectedAction.Properties
            .Where(prop=>prop.Values is { Count: > 1 })
            .Select(prop =>
            {
                if(prop.Values is not null)
                    foreach (var val in prop.Values)
                    {
                        // Each value is stamped with its property's Id, so the chosen value later
                        // carries the property identity into DataparkValue.Id.
                        val.Id = prop.Id;
                    }
                return new DataparcPropertyViewModel
                {
                    Items = prop.Values,
                    Name = prop.Name,
                    SelectedItem = prop.Values?.FirstOrDefault()
                };
            }).ToList();
        OnPropertyChanged(nameof(ActionProperties));
    }

    private async Task OnApplyCommand()
    {
        if(SelectedAction == null)
            return;
        
        // IsExecuting is raised before the call and cleared in finally, so the busy state ends
        // even if execution throws.
        IsExecuting = true;
        OnPropertyChanged(nameof(IsExecuting));
        try
        {
            await ExecuteCommand<ExecuteActionRequest>(showSuccessNotification: true);
            // Reached only when ExecuteCommand returns without throwing.
            _analyticsTracker.TrackActionExecuted(
                RevenueAnalyticsTracker.Form.ExecuteAction, 
                new { Action = SelectedAction?.Name, Properties = SelectedAction?.Properties?.ToList() });
        }
        finally
        {
            IsExecuting = false;
            OnPropertyChanged(nameof(IsExecuting));
        }
        
        
    }

    public override IRevenueControlCommandParams? GetRevenueControlCommandParams()
    {
        // OnApplyCommand checks the selection before executing, and this guard fails loudly for
        // any other caller that has none.
        if(SelectedAction is null)
            throw new InvalidOperationException("Action should be selected.");

        List<DataparkValue> values = [];
        if (ActionProperties.Count > 0)
        {
            // Pickers with no selection are skipped. Each sent value pairs the property Id stamped
            // in UpdateActionProperties with the chosen value's Name.
            values = ActionProperties
                .Where(p => p.SelectedItem is not null)
                .Select(p => p.SelectedItem!).Select(v=>new DataparkValue()
                {
                    Id = v.Id, 
                    Name = v.Name
                })
                .ToList();
        }

        return new DataparkExecuteActionCommandParams
        {
            ActionId = SelectedAction.Id,
            PropertyValues = values
        };
    }
}
