/*
 * Searches FlashParcs monthly pass accounts by contact, phone, email, unit, account or tag, and
 * shows the matches in a grid. It can also open one account's details and reset accounts to
 * neutral. Apply validates the inputs, publishes them for autofilling, and sends a
 * MonthlyAccountSearch action whose JSON result fills Items. The details and reset commands take a
 * grid row or the open details and send their own actions keyed by the account ID. MonthlyDetails
 * sets the mode, and Width, IsGridVisible and ErrorText switch the view between the grid, the
 * details and messages.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Telerik.Windows.Controls.GridView;
using System.Collections.Generic;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs.Actions;

internal class FlashParcsMonthliesListActionViewModel : BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private List<FlashParcsMonthlyAccount> _items = [];
    public override string CommandDisplayName => "Monthly Pass";
    /// <summary>
    /// Replaced as a whole rather than mutated. The setter does not recompute Width, so callers
    /// invoke UpdateWidth after changing it.
    /// </summary>
    public List<FlashParcsMonthlyAccount> Items
    {
        get => _items;
        private set
        {
            _items = value;
            OnPropertyChanged();
        }
    }
    
    private string? _contactName;
    public string? ContactName
    {
        get => _contactName;
        // Each search field setter also raises HasErrors, so bound validation refreshes as the
        // user types.
        set
        {
            _contactName = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    private string? _mobileNumber;
    public string? MobileNumber
    {
        get => _mobileNumber;
        set
        {
            _mobileNumber = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    private string? _emailAddress;
    public string? EmailAddress
    {
        get => _emailAddress;
        set
        {
            _emailAddress = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    private string? _unitNumber;
    public string? UnitNumber { get => _unitNumber;
        set
        {
            _unitNumber = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    private string? _accountNumber;
    public string? AccountNumber
    {
        get => _accountNumber;
        set
        {
            _accountNumber = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    
    private string? _tagNumber;
    public string? TagNumber
    {
        get => _tagNumber;
        set
        {
            _tagNumber = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    
    private FlashParcsMonthlyAccount? _selectedItem;
    public FlashParcsMonthlyAccount? SelectedItem
    {
        get => _selectedItem;
        set { _selectedItem = value; OnPropertyChanged(); }
    }
    
    private FlashParcsMonthlyAccountDetails? _monthlyDetails;
    /// <summary>
    /// Derived from MonthlyDetails, whose setter raises this change and recomputes Width.
    /// </summary>
    public bool IsDetailsMode => _monthlyDetails != null;
    public FlashParcsMonthlyAccountDetails? MonthlyDetails
    {
        get => _monthlyDetails;
        set
        {
            _monthlyDetails = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsDetailsMode));
            UpdateWidth();
   
        }
    }
    
    private bool _isGridVisible = false;
    public bool IsGridVisible
    {
        get => _isGridVisible;
        set
        {
            _isGridVisible = value;
            OnPropertyChanged();
        }
    }
    
    private string? _errorText;
    public string? ErrorText
    {
        get => _errorText;
        set
        {
            _errorText = value;
            // ErrorVisible follows ErrorText: null or empty hides the message, and any other text
            // shows it.
            ErrorVisible = !string.IsNullOrEmpty(_errorText);
            OnPropertyChanged();
        }
    }
    
    private bool _errorVisible;
    public bool ErrorVisible
    {
        get => _errorVisible;
        set { _errorVisible = value; OnPropertyChanged(); }
    }
    
    private int _width = 350;
    public int Width
    {
        get => _width;
        set
        {
            _width = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Only AccountNumber is validated. It may be empty; otherwise it must parse as a long. So
    /// "12a" returns an error, "123" or "" returns an empty string, and every other column returns
    /// empty.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            string error = string.Empty;
            if (columnName == "AccountNumber" && !string.IsNullOrEmpty(AccountNumber) && !long.TryParse(AccountNumber, out _))
                error = "Please enter integer value for 'AccountNumber'.";
            return error;
        }
    }

    /// <summary>
    /// Runs the indexer for all six search fields in order; an empty string means that field has no
    /// error.
    /// </summary>
    public override string[] ValidateProps =>
    [
        this["ContactName"],
        this["MobileNumber"],
        this["EmailAddress"],
        this["UnitNumber"],
        this["AccountNumber"],
        this["TagNumber"]
    ];
    
    protected override string GetErrors()
    {
        // Field errors take priority and are joined with commas, skipping empty entries.
        if (ValidateProps.Any(vp => !string.IsNullOrEmpty(vp)))
        {
            return string.Join(',', ValidateProps.Where(s => !string.IsNullOrEmpty(s)));
        }
        
        
        // With no field errors, at least one of the six search fields must be non-empty.
        if (string.IsNullOrEmpty(ContactName) && string.IsNullOrEmpty(MobileNumber) && string.IsNullOrEmpty(EmailAddress) && string.IsNullOrEmpty(UnitNumber) && string.IsNullOrEmpty(AccountNumber) && string.IsNullOrEmpty(TagNumber))
        {
            return "At least one parameter should be filled";
        }
        return string.Empty;
    }
    
    /// <summary>
    /// A new command is built on each read. It runs validation first and stops with ErrorText set
    /// when any error is found, and ObservesProperty disables it while IsLoading is true.
    /// </summary>
    public override ICommand ApplyCommand => (ApplyCommandWithLoading(async () =>
    {
        ErrorText = GetErrors();
        if (!string.IsNullOrEmpty(ErrorText))
        {
            return;
        }
        await OnApplyCommand();
    }, () => !IsLoading, $"{CommandDisplayName}") as ErrorHandlingDelegateCommand)!
            .ObservesProperty(() => IsLoading);
    
    public override IRevenueControlCommandParams? GetRevenueControlCommandParams()
    {
        // Each action here builds its own FlashParcsExecuteActionCommandParams and passes it
        // straight to ExecuteCommand, so no shared parameters are returned.
        return null;
    }
    
    public ICommand DetailsBackCommand => new ErrorHandlingDelegateCommand(() => 
        {
            OnDetailsBackCommand();
        },
        () =>
        {
            // The can-execute callback records an analytics event each time it is evaluated and
            // returns true, so the command is always enabled.
            _analyticsTracker.TrackActionExecuted(
                RevenueAnalyticsTracker.Form.ExActionDeviceDetailBack, 
                new { CommandDisplayName }, 
                AnalyticsEventType.RevenueControlResetMonthlyExecuted);
            return true;
        });
    
    public ICommand ResetCommand => new ErrorHandlingDelegateCommand(
        async () =>
            {
                // The null-forgiving access depends on the can-execute check, which enables this
                // command only while MonthlyDetails is set.
                await OnResetCommand(MonthlyDetails!);
            },
        () => MonthlyDetails is not null
    ).ObservesProperty(()=>MonthlyDetails);

    /// <summary>
    /// Resets the account bound to a grid row and is always enabled; rows without an account ID are
    /// ignored in OnResetCommand.
    /// </summary>
    public ICommand ButtonResetCommand => new DelegateCommand<GridViewRow>(async p => { await OnResetCommand(p); },
        p => true);
    
    public ICommand DetailsCommand => new DelegateCommand<GridViewRow>(async p =>
    {
        await OnDetailsClickCommand(p);
    }, p =>
    {
        // Like DetailsBackCommand, evaluating can-execute logs an analytics event with the current
        // search fields and returns true.
        _analyticsTracker.TrackActionExecuted(
            RevenueAnalyticsTracker.Form.ExActionDeviceStateDetail, 
            new {
                CommandDisplayName,
                AccountNumber,
                ContactName,
                MobileNumber,
                EmailAddress,
                UnitNumber,
                TagNumber
            }, 
            AnalyticsEventType.RevenueControlResetMonthlyExecuted);
        
        return true;
    });
    
    public FlashParcsMonthliesListActionViewModel(
        IRevenueControlClient revenueControlClient, 
        RevenueControlSettings revenueControlSettings, 
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        ILogger logger, 
        IAutofillingDataPublisher autofillingDataPublisher
        ) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
        // Going through the setter raises the mode notifications and sets Width to 350 via
        // UpdateWidth.
        MonthlyDetails = null;
        
    }

    private void UpdateWidth()
    {
        // 350 while details are shown or the list is empty, otherwise 900; for example, three
        // items with no details open gives 900.
        Width = IsDetailsMode || Items is not { Count: > 0 } ? 350 : 900;
    }


    private async Task OnApplyCommand()
    {
        // Clears the previous error, details and results before searching, so a failed search
        // leaves an empty grid.
        ErrorText = null;
        MonthlyDetails = null;
        Items = [];
        
        // Publishes the raw search fields for autofilling before the search is sent, with the
        // first three arguments null.
        _autofillingDataPublisher.PublishFlashAutofilling(null, null, null, new FlashParcsMappingPassBackCmdParams
        {
            AccountNumber = AccountNumber,
            ContactName = ContactName,
            EmailAddress = EmailAddress,
            UnitNumber = UnitNumber,
            MobileNumber = MobileNumber,
            TagNumber = TagNumber
        });

        // Null fields are sent as empty strings, and AccountNumber is sent under the key
        // SearchString.
        var flashResponse = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(new FlashParcsExecuteActionCommandParams()
        {
            Action =  FlashParcsAction.MonthlyAccountSearch,
            Values = new Dictionary<string, string>()
            {
                { "ContactName", ContactName ?? ""},
                { "MobileNumber", MobileNumber ?? ""},
                { "EmailAddress", EmailAddress ?? ""},
                { "UnitNumber", UnitNumber ?? ""},
                { "SearchString", AccountNumber ?? ""}, 
                { "TagNumber", TagNumber ?? ""}
            },
        });
        if(flashResponse is { Success:true }  && !string.IsNullOrEmpty(flashResponse.DataJson))
        {
            // A JSON null payload yields an empty list, while malformed JSON makes JsonSerializer
            // throw.
            Items = JsonSerializer.Deserialize<List<FlashParcsMonthlyAccount>>(flashResponse.DataJson) ?? [];
        }
        else
        {
            // A failed call or empty payload returns here, before the width and grid updates and
            // before analytics is tracked.
            ErrorText = "Unable to get search results.";
            return;
        }
        
        // Needed here because the Items setter does not recompute Width.
        UpdateWidth();
        
        // A successful but empty result shows an error text and hides the grid; analytics is still
        // tracked below.
        if(Items == null || Items.Count == 0)
        {
            ErrorText = "There are no items to display.";
            IsGridVisible = false;
        }
        else
        {
            IsGridVisible = true;
        }
        _analyticsTracker.TrackActionExecuted(
            RevenueAnalyticsTracker.Form.MonthlyReset, 
            new {
                CommandDisplayName, 
                AccountNumber,
                ContactName,
                MobileNumber,
                EmailAddress,
                UnitNumber,
                TagNumber}, 
            AnalyticsEventType.RevenueControlResetMonthlyExecuted);
    }

    async Task OnDetailsClickCommand(GridViewRow gridViewRow)
    {
        // Ignores clicks whose row is null or not bound to an account.
        if(gridViewRow?.DataContext is not FlashParcsMonthlyAccount accountItem)
            return;
        
        // Clears the grid selection, then waits 300 ms before loading the details.
        SelectedItem = null;
        await Task.Delay(300);
        
        // Accounts without a MonthlyAccountID open nothing.
        if (accountItem.MonthlyAccountID.HasValue)
            await LoadMonthlyDetails(accountItem.MonthlyAccountID.Value);
    }
    
    private async Task LoadMonthlyDetails(Guid monthlyId)
    {
        var detailItems = new List<FlashParcsMonthlyAccountDetails>();
        try
        {
            // MonthlyDetails is cleared first, so the view leaves any previous details while
            // loading.
            IsLoading = true;
            MonthlyDetails = null;

            var response = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(new FlashParcsExecuteActionCommandParams()
            {
                Action =  FlashParcsAction.GetMonthlyAccountDetails,
                Values = new Dictionary<string, string>()
                {
                    { "AccountId", monthlyId.ToString() }
                },
            });
            if(response is { Success:true }  && !string.IsNullOrEmpty(response.DataJson))
            {
                detailItems = JsonSerializer.Deserialize<List<FlashParcsMonthlyAccountDetails>>(response.DataJson) ?? [];
            }
        }
        finally
        {
            // Runs on success, failure or exception. It takes the first detail record, or null,
            // and hides the grid, so a failed load leaves both the grid and the details hidden.
            IsLoading = false;
            MonthlyDetails = detailItems.FirstOrDefault();
            IsGridVisible = false;
        }
    }
    
    private void OnDetailsBackCommand()
    {
        // Leaving details mode shows the existing grid results again; Items is not reloaded.
        MonthlyDetails = null;
        IsGridVisible = true;
    }

    private async Task OnResetCommand(FlashParcsMonthlyAccountDetails monthlyDetails)
    {
        var isSuccess = false;
        try
        {
            IsLoading = true;

            // Sends a ResetMonthlyAccountToNeutral action for the account whose details are open.
            var response = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(new FlashParcsExecuteActionCommandParams()
            {
                Action =  FlashParcsAction.ResetMonthlyAccountToNeutral,
                Values = new Dictionary<string, string>()
                {
                    { "AccountId", monthlyDetails.MonthlyAccountID.ToString() }
                },
            }, true);
            // A null response counts as failure.
            isSuccess = response?.Success ?? false;
            
        }
        finally
        {
            IsLoading = false;
            // Only a successful reset returns to the grid; on failure or exception the details
            // stay open.
            if(isSuccess)
                OnDetailsBackCommand();
            
        }
    }

    private async Task OnResetCommand(GridViewRow gridViewRow)
    {
        // Only rows bound to an account with a MonthlyAccountID go on; the property pattern both
        // null-checks and unwraps the ID.
        if((gridViewRow?.DataContext as FlashParcsMonthlyAccount)?.MonthlyAccountID is not { } monthlyAccountId)
            return;
        
        var isSuccess = false;
        try
        {
            IsLoading = true;

            var response = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(new FlashParcsExecuteActionCommandParams()
            {
                Action =  FlashParcsAction.ResetMonthlyAccountToNeutral,
                Values = new Dictionary<string, string>()
                {
                    { "AccountId", monthlyAccountId.ToString() }
                },
            }, true);
            isSuccess = response?.Success ?? false;
            
        }
        finally
        {
            IsLoading = false;
            // On success this also clears any open details and shows the grid, whose rows are not
            // refreshed after the reset.
            if(isSuccess)
                OnDetailsBackCommand();
            
        }
    }
}
