/*
 * Lists the parking actions that come from a shared loading task and turns each one into a
 * clickable entry. Choosing an entry replaces the action panel's content with a form for that
 * single action, and that form's back action puts the list back. The constructor starts a
 * background task that awaits the loading task, builds the entries and assigns Actions in one
 * step. Its finally block then clears IsLoadingActions on the UI dispatcher. UserControl must be
 * assigned before any entry is clicked, because every entry's handler reads its ActionControlPanel
 * at click time.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ResolveParking;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;

internal class ResolveParkingActionViewModel : BaseActionViewModel
{
    /// <summary>
    /// Supplied by the caller rather than started here, so every list form opened from the same
    /// revenue control screen awaits one fetch and sees the same result, including a null one from
    /// a failed fetch.
    /// </summary>
    private readonly Task<List<ResolveParkingSpecificAction>?> _loadActionsTask;
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly Lane _lane;
    private bool _isLoadingActions;
    private bool _isExecuting;
    private ResolveParkingSpecificAction? _selectedAction;
    private List<ResolveParkingCommandViewModel> _actions;

    public override string CommandDisplayName => "Execute action.";

    /// <summary>
    /// Filled in through an object initializer after the constructor has run; it stays null until
    /// then, so the entry handlers must not run before the assignment.
    /// </summary>
    public View.RevenueControl.Redesign.RevenueControl UserControl { get; set; } = null!;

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

    public ResolveParkingSpecificAction? SelectedAction
    {
        get => _selectedAction;
        set
        {
            _selectedAction = value;
            OnPropertyChanged(nameof(SelectedAction));
        }
    }

    public List<ResolveParkingCommandViewModel> Actions
    {
        get => _actions;
        set
        {
            _actions = value;
            OnPropertyChanged(nameof(Actions));
        }
    }

    /// <summary>
    /// Stays null because nothing runs from this list itself; execution happens in the per-action
    /// form that is created when an entry is chosen.
    /// </summary>
    public override ICommand ApplyCommand => null;

    public ResolveParkingActionViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Task<List<ResolveParkingSpecificAction>?> loadActionsTask,
        Lane lane,
        ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _loadActionsTask = loadActionsTask;
        _lane = lane;
        // Starts as an empty list so bindings have something to show while loading, and it stays
        // empty when the fetch yields null.
        Actions = [];
        // Set before the background work starts, so the loading state is visible right away; only
        // the finally block below resets it.
        IsLoadingActions = true;

        Task.Factory.StartNew(async () =>
        {
            try
            {
                var actions = await _loadActionsTask;
                // Null is the failure result of the loading task, and in that case no entries are
                // built.
                if (actions != null)
                {
                    var commands = new List<ResolveParkingCommandViewModel>();
                    foreach (var action in actions)
                    {
                        // Uses the mapped label when there is one, for example Vend becomes "Vend
                        // Gate"; any command without a mapping falls back to its enum name passed
                        // through SplitByCaps.
                        var name = ResolveParkingCommandMapping.ActionToDisplayName.TryGetValue(action.Command, out var displayName) ? displayName : action.Command.ToString().SplitByCaps();
                        var command = new ResolveParkingCommandViewModel(
                            name,
                            new ErrorHandlingDelegateCommand(() =>
                            {
                                // Keeps the panel's current first child, normally this list's
                                // control, before the panel is cleared, so the back action can
                                // restore it; it is null if the panel was empty.
                                var savedControl = UserControl.ActionControlPanel.Children.Cast<UIElement>().FirstOrDefault();
                                UserControl.ActionControlPanel.Children.Clear();
                                var uControl = new ResolveParkingSimpleActionUserControl
                                {
                                    DataContext = new ResolveParkingSimpleActionViewModel(
                                        _revenueControlClient,
                                        _revenueControlSettings,
                                        _analyticsTracker,
                                        _wpfNotifications,
                                        action,
                                        _lane,
                                        _logger)
                                    {
                                        BackCommandAction = () =>
                                        {
                                            // Removes the single-action form before restoring the
                                            // saved list control, so the panel holds one child
                                            // again.
                                            UserControl.ActionControlPanel.Children.Clear();
                                            UserControl.ActionControlPanel.Children.Add(savedControl);
                                        }
                                    }
                                };
                                UserControl.ActionControlPanel.Children.Add(uControl);

                                // Recorded on each click, in addition to the ExecuteAction
                                // form-open that the revenue control screen records when it opens
                                // the list.
                                _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
                            }, $"Execute Action {action?.Command}"),
                            action);
                        commands.Add(command);
                    }

                    // Replaces the whole collection at once, so bindings get a single change
                    // notification rather than one per entry.
                    Actions = commands;
                }
            }
            finally
            {
                // Marshalled to the dispatcher because this code runs off the UI thread while the
                // flag is bound to the view; it also runs if awaiting the load task throws.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsLoadingActions = false;
                });
            }
        });
    }

    /// <summary>
    /// Returns null because this list form sends no command of its own.
    /// </summary>
    public override IRevenueControlCommandParams GetRevenueControlCommandParams() => 
        null;
}
