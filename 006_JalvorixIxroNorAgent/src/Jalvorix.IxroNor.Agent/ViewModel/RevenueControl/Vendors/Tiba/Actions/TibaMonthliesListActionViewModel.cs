/*
 * Loads the parking vendor's monthly pass list in the background as soon as the view model is
 * created, lets the user filter it by pass id, and opens the details of a single pass. Loading,
 * detail lookups and resets all go through ExecuteCommand with a vendor action code, and the
 * returned DataJson is deserialized into list or detail models. MonthlyDetails is the shared state
 * that switches the view between list mode and details mode, and IsLoading blocks Apply while a
 * request is running. A reset can start from the open details or straight from a grid row. In
 * either case it sets PassBackFlag and sends the whole details object back as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba.Actions;

internal class TibaMonthliesListActionViewModel : BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private string? _monthlyId;
    private TibaMonthliesListItem? _selectedItem;
    private List<TibaMonthliesListItem> _filteredItems = new();
    private TibaMonthlyDetails? _monthlyDetails;
    private string? _errorText;
    private bool _errorVisible;

    public TibaMonthliesListActionViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        ILogger logger,
        IAutofillingDataPublisher autofillingDataPublisher)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _autofillingDataPublisher = autofillingDataPublisher;

        // IsLoading starts true so Apply stays disabled until the first list request finishes.
        IsLoading = true;
        MonthlyDetails = null;
        // The request runs on a pool thread, so every change to bound properties that matters for
        // display is marshalled back in the finally block through the application dispatcher.
        _ = Task.Factory.StartNew(async () =>
        {
            try
            {
                var getMonthliesListResponse = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(
                    new TibaExecuteActionCommandParams { Action = TibaAction.GetMonthliesList });
                Items = new List<TibaMonthliesListItem>();
                // Only a successful response with non-empty JSON fills Items. Any other response
                // leaves the empty list and the error text, and returns early; the finally block
                // still runs, so loading ends and an empty grid is shown.
                if (getMonthliesListResponse?.Success == true && !string.IsNullOrEmpty(getMonthliesListResponse.DataJson))
                {
                    Items = JsonSerializer.Deserialize<List<TibaMonthliesListItem>>(getMonthliesListResponse.DataJson) ?? new List<TibaMonthliesListItem>();
                }
                else
                {
                    ErrorText = "Unable to get search results.";
                    return;
                }
                // A successful but empty JSON array such as "[]" gives zero items, which shows the
                // no-items message but still records the analytics event below.
                if (Items == null || Items.Count == 0)
                {
                    ErrorText = "There are no items to display.";
                }

                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.MonthlyReset,
                    Tuple.Create(CommandDisplayName, MonthlyId), AnalyticsEventType.RevenueControlResetMonthlyExecuted);
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsLoading = false;
                    // FilteredItems gets the same list instance as Items, so the grid starts out
                    // unfiltered.
                    FilteredItems = Items;
                });
            }
        });
    }

    public override string CommandDisplayName => "Monthly Pass";
    public List<TibaMonthliesListItem> Items { get; private set; } = new();
    public List<TibaMonthliesListItem> FilteredItems
    {
        get => _filteredItems;
        private set
        {
            _filteredItems = value;
            OnPropertyChanged();
        }
    }

    public string? MonthlyId
    {
        get => _monthlyId;
        set
        {
            _monthlyId = value;
            OnPropertyChanged();
        }
    }

    public TibaMonthliesListItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Computed from the backing field, so the MonthlyDetails setter raises its change notification
    /// by hand.
    /// </summary>
    public bool IsDetailsMode => _monthlyDetails != null;

    public TibaMonthlyDetails? MonthlyDetails
    {
        get => _monthlyDetails;
        set
        {
            // The reference check skips notifications when the same object is assigned again.
            // Assigning null twice raises nothing.
            if (_monthlyDetails != value)
            {
                _monthlyDetails = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDetailsMode));
            }
        }
    }

    public string? ErrorText
    {
        get => _errorText;
        set
        {
            _errorText = value;
            // ErrorVisible is derived here, so any non-empty message shows the error area and null
            // or "" hides it.
            ErrorVisible = !string.IsNullOrEmpty(_errorText);
            OnPropertyChanged();
        }
    }
    public bool ErrorVisible
    {
        get => _errorVisible;
        set
        {
            _errorVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Re-evaluates its CanExecute whenever IsLoading changes, keeping Apply disabled during any
    /// request.
    /// </summary>
    public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(OnApplyCommand, () => !IsLoading, CommandDisplayName)
                                                .ObservesProperty(() => IsLoading);

    /// <summary>
    /// The screen supplies no parameters for the base apply flow; its requests are built in the
    /// methods below.
    /// </summary>
    public override IRevenueControlCommandParams? GetRevenueControlCommandParams()
    {
        return null;
    }

    /// <summary>
    /// The CanExecute delegate records an analytics event each time it is evaluated and always
    /// allows the command.
    /// </summary>
    public ICommand DetailsBackCommand => new ErrorHandlingDelegateCommand(OnDetailsBackCommand,
        () =>
        {
            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceDetailBack,
                Tuple.Create(CommandDisplayName, MonthlyId), AnalyticsEventType.RevenueControlResetMonthlyExecuted);
            return true;
        });
    /// <summary>
    /// Enabled only while a details object is open. The notification from the MonthlyDetails setter
    /// triggers re-evaluation.
    /// </summary>
    public ICommand ResetCommand => new ErrorHandlingDelegateCommand(async () => await OnResetCommand(MonthlyDetails),
        () => MonthlyDetails != null)
        .ObservesProperty(() => MonthlyDetails);
    public ICommand ButtonResetCommand => new ErrorHandlingDelegateCommand<GridViewRow>(async p => await OnResetCommand(p), p => true);
    public ICommand DetailsCommand => new ErrorHandlingDelegateCommand<GridViewRow>(async p => await OnDetailsClickCommand(p),
        p =>
        {
            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceStateDetail,
                Tuple.Create(CommandDisplayName, MonthlyId), AnalyticsEventType.RevenueControlResetMonthlyExecuted);
            return true;
        });

    /// <summary>
    /// Filtering is a case-insensitive substring match on the pass id, and items without an id are
    /// dropped. For example, "ab1" matches "XAB12" but not "A-B1". An empty or null filter restores
    /// the full list.
    /// </summary>
    private void OnApplyCommand()
    {
        if (!string.IsNullOrEmpty(MonthlyId))
        {
            FilteredItems = Items.Where(x => x.MonthlyID != null)
                .Where(x => x.MonthlyID.Contains(MonthlyId, System.StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
        else
        {
            FilteredItems = Items;
        }
        // The error text is recomputed on every apply, so a previous no-items message is cleared
        // once a filter matches something.
        if (FilteredItems == null || FilteredItems.Count == 0)
        {
            ErrorText = "There are no items to display.";
        }
        else
        {
            ErrorText = null;
        }
    }

    private async Task OnDetailsClickCommand(GridViewRow gridViewRow)
    {
        // The grid row's DataContext carries the list item. Rows without an item or without an id
        // are ignored.
        var item = gridViewRow?.DataContext as TibaMonthliesListItem;
        if (item?.MonthlyID != null)
        {
            // The selection is cleared, and 300 ms pass before the details request starts.
            SelectedItem = null;
            await Task.Delay(300);
            await LoadMonthlyDetails(item.MonthlyID);
        }
    }

    private async Task LoadMonthlyDetails(string monthlyId)
    {
        try
        {
            IsLoading = true;
            // Clearing first drops the view out of details mode while the new details load. If the
            // lookup then returns null, it stays in list mode.
            MonthlyDetails = null;
            MonthlyDetails = await LoadMonthlyDetailsImpl(monthlyId);
            // The loaded details are published for autofilling even when they are null.
            _autofillingDataPublisher.PublishTibaAutofilling(null, null, MonthlyDetails);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task<TibaMonthlyDetails?> LoadMonthlyDetailsImpl(string monthlyId)
    {
        var monthlyDetailsResponse = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(
            new TibaExecuteActionCommandParams { Action = TibaAction.GetMonthlyDetails, Values = new Dictionary<string, string>([ new("MonthlyId", monthlyId) ])});
        if (monthlyDetailsResponse?.Success == true && !string.IsNullOrEmpty(monthlyDetailsResponse.DataJson))
        {
            // The details arrive as a JSON array. Only the first element is used, and an empty
            // array or a failed response yields null.
            var monthlyDetails = JsonSerializer.Deserialize<List<TibaMonthlyDetails>>(monthlyDetailsResponse.DataJson) ?? new List<TibaMonthlyDetails>();
            return monthlyDetails.FirstOrDefault();
        }
        return null;
    }

    private void OnDetailsBackCommand()
    {
        MonthlyDetails = null;
    }

    private async Task OnResetCommand(TibaMonthlyDetails monthlyDetails)
    {
        var isSuccess = false;
        try
        {
            IsLoading = true;
            // The caller's details object is changed in place before it is serialized, so the open
            // details keep PassBackFlag "1" even if the update fails.
            monthlyDetails.PassBackFlag = "1";
            var updateResponse = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(
                new TibaExecuteActionCommandParams {
                    Action = TibaAction.UpdateMonthly,
                    Values = new Dictionary<string, string>([ new("MonthlyDetails", JsonSerializer.Serialize(monthlyDetails)) ])}, true);
            // A null response counts as failure, which leaves the details view open.
            isSuccess = updateResponse?.Success ?? false;
        }
        finally
        {
            // The finally block runs through the dispatcher, so IsLoading and the return to the
            // list are set on the UI thread. On success, clearing MonthlyDetails leaves details
            // mode.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = false;
                if (isSuccess)
                {
                    OnDetailsBackCommand();
                }
            });
        }
    }

    /// <summary>
    /// This is the row-level reset: it fetches fresh details for the row's id and then sends the
    /// same update as the details-view reset.
    /// </summary>
    private async Task OnResetCommand(GridViewRow gridViewRow)
    {
        var item = gridViewRow?.DataContext as TibaMonthliesListItem;
        if (item == null || item.MonthlyID == null)
        {
            return;
        }

        var isSuccess = false;
        try
        {
            IsLoading = true;
            var monthlyDetails = await LoadMonthlyDetailsImpl(item.MonthlyID);
            if (monthlyDetails == null)
            {
                // Returning here still runs the finally block, which clears IsLoading, while
                // isSuccess stays false.
                return;
            }
            monthlyDetails.PassBackFlag = "1";
            var updateResponse = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(
                new TibaExecuteActionCommandParams
                {
                    Action = TibaAction.UpdateMonthly,
                    Values = new Dictionary<string, string>([ new("MonthlyDetails", JsonSerializer.Serialize(monthlyDetails)) ])}, true);
            isSuccess = updateResponse?.Success ?? false;
        }
        finally
        {
            IsLoading = false;
            if (isSuccess)
            {
                OnDetailsBackCommand();
            }
        }
    }
}
