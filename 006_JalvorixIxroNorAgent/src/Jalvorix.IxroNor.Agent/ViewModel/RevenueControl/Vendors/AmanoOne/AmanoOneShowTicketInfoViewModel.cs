/*
 * Searches tickets on the current lane by a free-text term, shows matches in a results grid or a
 * not-found message, and lets the user push a chosen row into autofilling. Validation stays off
 * until the user first sets the search term, so the form opens without an error. A successful
 * response is mapped into flat display rows with readable times, and three flags switch the view
 * between search entry, results grid and not-found message; IsSearchEnter's setter hides the other
 * two whenever it turns on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;

public class AmanoOneShowTicketInfoViewModel : BaseActionViewModel
{
    protected readonly RevenueAnalyticsTracker _analyticsTracker;
    protected readonly Lane _lane;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private string _value;
    private List<TicketResultItemViewModel> _searchResults;
    private bool _isTicketsNotFoundVisible = false;
    private bool _isSearchResultsGridVisible = false;
    private bool _isSearchEnter = true;

    public AmanoOneShowTicketInfoViewModel(IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        IAutofillingDataPublisher autofillingDataPublisher,
        Lane lane,
        Microsoft.Extensions.Logging.ILogger logger)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _autofillingDataPublisher = autofillingDataPublisher;
        _lane = lane;
        // Switched on by the first write to Value, so the minimum-length error only appears once
        // the user starts typing.
        IsValidationEnabled = false;
    }


    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public bool IsSearchEnter
    {
        get => _isSearchEnter;
        set
        {
            _isSearchEnter = value;
            // Turning search entry on hides both result views; turning it off leaves them as they
            // are.
            if (value)
            {
                IsTicketsNotFoundVisible = false;
                IsSearchResultsGridVisible = false;
            }

            OnPropertyChanged(nameof(IsSearchEnter));
        }
    }
    
    public List<TicketResultItemViewModel> SearchResults
    {
        get => _searchResults;
        set
        {
            _searchResults = value;
            OnPropertyChanged(nameof(SearchResults));
        }
    }

    public bool IsTicketsNotFoundVisible
    {
        get => _isTicketsNotFoundVisible;
        set
        {
            _isTicketsNotFoundVisible = value;
            OnPropertyChanged(nameof(IsTicketsNotFoundVisible));
        }
    }

    public bool IsSearchResultsGridVisible
    {
        get => _isSearchResultsGridVisible;
        set
        {
            _isSearchResultsGridVisible = value;
            OnPropertyChanged(nameof(IsSearchResultsGridVisible));
        }
    }

    public override string this[string columnName]
    {
        get
        {
            if (!IsValidationEnabled)
            {
                return string.Empty; // Ничего не возвращаем, пока валидация не включена
            }
            string result = string.Empty;
            if (columnName == nameof(Value))
            {
                // For example "ab" fails and "abc" passes; null and empty also fail.
                if (string.IsNullOrEmpty(Value) || Value.Length < 3)
                    result = "Search term should include at least 3 characters.";
            }

            return result;
        }
    }

    public override string[] ValidateProps => new[] { this[nameof(Value)] };

    public override string CommandDisplayName => "Ticket Search";

    public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
        {
            var result = await ExecuteCommand<ShowTicketInfoRequest, AmanoOneSearchTicketResponse>();

            // When the response is null or unsuccessful, the rows and flags keep their previous
            // values.
            if (result?.Success == true)
            {
                // Rows whose Type is AccessHolder, compared case-insensitively, use the access
                // holder id as ID and others use the credential; Status prefers IOStatus and falls
                // back to Status when IOStatus is null or empty. A null Collection leaves
                // SearchResults null.
                SearchResults = result.Collection
                    ?.Select(item => new TicketResultItemViewModel
                    {
                        Type = item.Type,
                        ID = item.Type.Equals("AccessHolder", StringComparison.InvariantCultureIgnoreCase) ? item.AccessHolderId : item.Credential,
                        Status = string.IsNullOrEmpty(item.IOStatus) ? item.Status : item.IOStatus,
                        FirstName = item.FirstName,
                        LastName = item.LastName,
                        EntryTime = AmanoOneTimeToDisplayToString(item.EntryTime),
                        LastActivity = AmanoOneTimeToDisplayToString(item.LastActivity),
                        PaidTime = AmanoOneTimeToDisplayToString(item.PaidTime),
                        Credential = item.Credential
                    }).ToList();

                var hasResults = SearchResults != null && SearchResults.Any();
                // Order matters: when nothing is found, setting IsSearchEnter to true first hides
                // the not-found message and the next line shows it again; swapping these lines
                // would leave it hidden.
                IsSearchEnter = !hasResults;
                IsTicketsNotFoundVisible = !hasResults;
                IsSearchResultsGridVisible = hasResults;
            }

            // Tracked after every completed search, including unsuccessful or empty ones.
            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket, new { Value });
        },
        CommandDisplayName);

    protected string AmanoOneTimeToDisplayToString(string amanoTime)
    {
        if (string.IsNullOrEmpty(amanoTime))
        {
            return amanoTime;
        }

        // The shown time keeps the offset parsed from the string, or the local offset when the
        // string has none, without conversion. The format uses a 12-hour clock with AM/PM, so hour
        // 14 shows as 02 PM, and the separator and designator follow the current culture.
        // Unparseable input is returned unchanged.
        if (DateTimeOffset.TryParse(amanoTime, out var parsedTime))
            return parsedTime.ToString("dd/MM/yyyy hh:mm:ss tt");

        return amanoTime;
    }

    public ICommand NewSearchCommand => new ErrorHandlingDelegateCommand(() =>
    {
        // Setting IsSearchEnter to true already hides the grid and the not-found message.
        IsSearchEnter = true;
        SearchResults = null;
        IsTicketsNotFoundVisible = false;
    });

    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        // The search category is fixed to Ticket and the device id is the lane's facility code.
        return new AmanoOneTicketSearchCommandParams { SearchTerm = Value, DeviceID = _lane.FacilityLaneCode, SearchCategory = "Ticket" };
    }

    public ICommand AutofillCommand => new DelegateCommand<TicketResultItemViewModel>(OnAutofillCommand);

    private void OnAutofillCommand(TicketResultItemViewModel? searchTicketInfo)
    {
        // Ignores a null row, which the command can receive when invoked without a parameter.
        if (searchTicketInfo == null)
        {
            return;
        }

        // Only the selected row is published; this form passes null as the first argument.
        _autofillingDataPublisher.PublishAmanoOneAutofilling(null, searchTicketInfo);
    }

    /// <summary>
    /// Flat display row built from one search result; the time fields hold display strings, not
    /// parsed times.
    /// </summary>
    public class TicketResultItemViewModel
    {
        public string? Type { get; set; }
        public string? ID { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? IOStatus { get; set; }
        public string? Credential { get; set; }
        public string? Status { get; set; }
        public string? EntryTime { get; set; }
        public string? PaidTime { get; set; }
        public string? LastActivity { get; set; }
    }
}
