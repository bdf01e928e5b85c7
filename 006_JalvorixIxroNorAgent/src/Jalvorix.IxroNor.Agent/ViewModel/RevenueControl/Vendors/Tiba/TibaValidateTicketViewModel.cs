/*
 * Drives a two-phase ticket validation screen. In the search phase the user enters a numeric
 * ticket number, and the ticket lookup fills the matching tickets and the available validation
 * discounts. In the validation phase the user picks one ticket and one discount, and the base
 * apply flow submits them. IsSearchEnter and IsValidationEnter choose which fields the indexer
 * validates, while IsValidationEnabled suppresses all errors until input has been touched.
 * NewValidationCommand resets everything back to the search phase.
 */
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba;

internal class TibaValidateTicketViewModel : BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private string? _ticketNumber;
    /// <summary>
    /// The screen starts in the search phase.
    /// </summary>
    private bool _isSearchEnter = true;
    private bool _isValidationEnter;
    private List<TibaTicketWrapper>? _tickets;
    private List<ValidationDiscount>? _availableValidationDiscounts;
    private string? _selectedValidationId;
    private TibaTicketWrapper? _selectedValidationTicket;
    private bool _isTicketsNotFoundVisible;

    public TibaValidateTicketViewModel(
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
    }

    public string? TicketNumber
    {
        get => _ticketNumber;
        set
        {
            _ticketNumber = value;
            // Typing a ticket number turns validation on, so errors appear only after the first
            // edit.
            IsValidationEnabled = true;
            OnPropertyChanged();
            // HasErrors is raised alongside each validated property so the view refreshes the
            // overall error state.
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public bool IsSearchEnter
    {
        get => _isSearchEnter;
        set
        {
            _isSearchEnter = value;
            OnPropertyChanged();
        }
    }

    public bool IsValidationEnter
    {
        get => _isValidationEnter;
        set
        {
            _isValidationEnter = value;
            OnPropertyChanged();
        }
    }

    public List<TibaTicketWrapper>? Tickets
    {
        get => _tickets;
        set
        {
            _tickets = value;
            OnPropertyChanged();
        }
    }

    public List<ValidationDiscount>? AvailableValidationDiscounts
    {
        get => _availableValidationDiscounts;
        set
        {
            _availableValidationDiscounts = value;
            OnPropertyChanged();
        }
    }

    public string? SelectedValidationId
    {
        get => _selectedValidationId;
        set
        {
            _selectedValidationId = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public TibaTicketWrapper? SelectedValidationTicket
    {
        get => _selectedValidationTicket;
        set
        {
            _selectedValidationTicket = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public bool IsTicketsNotFoundVisible
    {
        get => _isTicketsNotFoundVisible;
        set
        {
            _isTicketsNotFoundVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Returns one error message per property and "" when it is valid. The phase flags decide which
    /// properties are checked, and disabled validation hides every message.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            if (!IsValidationEnabled)
            {
                return string.Empty;
            }
            var result = string.Empty;
            if (IsSearchEnter)
            {
                switch (columnName)
                {
                    case nameof(TicketNumber):
                        // An empty ticket number passes, and only non-digit characters fail. For
                        // example, "123" passes while "12a" or "-5" fails.
                        if (!string.IsNullOrEmpty(TicketNumber) && !TicketNumber.All(char.IsDigit))
                        {
                            result = "Ticket should be numeric value.";
                        }
                        break;
                }
            }

            if (IsValidationEnter)
            {
                switch (columnName)
                {
                    case nameof(SelectedValidationId):
                        if (string.IsNullOrEmpty(SelectedValidationId))
                        {
                            result = "Validation discount should be selected.";
                        }
                        break;
                    case nameof(SelectedValidationTicket):
                        if (SelectedValidationTicket == null)
                        {
                            result = "Validation ticket should be selected.";
                        }
                        break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Evaluates the indexer for all three validated properties. Each entry is "" unless the
    /// current phase and input produce an error.
    /// </summary>
    public override string[] ValidateProps =>
    [
        this[nameof(TicketNumber)],
        this[nameof(SelectedValidationTicket)],
        this[nameof(SelectedValidationId)],
    ];
    public override string CommandDisplayName => "Validate Ticket";
    /// <summary>
    /// Submission goes through the base loading wrapper with a ValidateTicketRequest.
    /// </summary>
    public override ICommand ApplyCommand => ApplyCommandWithLoading(async () => await ExecuteCommand<ValidateTicketRequest>());
    public ICommand SearchTicketCommand
    {
        get
        {
            return new ErrorHandlingDelegateCommand(async () =>
            {
                IsLoading = true;
                try
                {
                    // Looks up the entered number with a ticket-info request. Any exception is
                    // left to the error-handling command.
                    var tiketInfoResponse = await ExecuteCommand<ShowTicketInfoRequest, TicketInfoResponse>(new TicketCommandParams { Ticket = TicketNumber, });
                    if (tiketInfoResponse?.Success == true)
                    {
                        Tickets = tiketInfoResponse.TibaTicket?.Select(tt => new TibaTicketWrapper(tt)).ToList();
                        // When the response reports no tickets, the not-found notice is shown and
                        // the price list is never requested. The early return also skips the
                        // analytics call below.
                        if (tiketInfoResponse.Tickets == null || !tiketInfoResponse.Tickets.Any())
                        {
                            IsTicketsNotFoundVisible = true;
                            return;
                        }
                        else
                        {
                            var priceList = await GetValidationPriceList();
                            // The screen moves to the validation phase only when a price list
                            // arrived. Otherwise it stays in the search phase with the tickets
                            // already assigned.
                            if (priceList != null)
                            {
                                AvailableValidationDiscounts = priceList;
                                IsSearchEnter = false;
                                IsValidationEnter = true;
                                // Validation is switched off before the selections are cleared, so
                                // the empty selections do not show errors right away when the
                                // phase changes.
                                IsValidationEnabled = false;
                                SelectedValidationId = null;
                                SelectedValidationTicket = null;
                            }
                        }
                    }
                    // This is reached after a failed lookup as well as after a successful one.
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ValidateTicket);
                }
                finally
                {
                    IsLoading = false;
                }
            }, CommandDisplayName);
        }
    }

    public ICommand NewValidationCommand
    {
        get
        {
            return new ErrorHandlingDelegateCommand(() =>
            {
                IsSearchEnter = true;
                IsValidationEnter = false;
                // Unlike the phase switch after a search, the reset turns validation back on, so a
                // stale invalid ticket number would be flagged immediately.
                IsValidationEnabled = true;
                Tickets = null;
                AvailableValidationDiscounts = null;
                SelectedValidationId = null;
                SelectedValidationTicket = null;
                IsTicketsNotFoundVisible = false;
            });
        }
    }

    /// <summary>
    /// The ticket id is sent as a string, and it is null when no ticket is selected.
    /// </summary>
    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        var result = new ValidateTicketCommandParams
        {
            PriceId = SelectedValidationId,
            Ticket = SelectedValidationTicket?.Id.ToString(),
        };
        // Autofilling gets the selected ticket's display text and the discount name matched by id.
        // Either value is null when nothing is selected or no discount has that id.
        _autofillingDataPublisher.PublishTibaAutofilling(
            SelectedValidationTicket?.DisplayName,
            AvailableValidationDiscounts?.FirstOrDefault(discount => discount.ValidationId == SelectedValidationId)?.ValidationName, null);
        return result;
    }

    internal class TibaTicketWrapper
    {
        /// <summary>
        /// Wraps a ticket so the selector can show a readable line while Id stays available for the
        /// request.
        /// </summary>
        private TibaTicketInfo _tibaTicketInfo;

        public TibaTicketWrapper(TibaTicketInfo tibaTicketInfo)
        {
            _tibaTicketInfo = tibaTicketInfo;
        }

        public int Id => _tibaTicketInfo.Id;
        /// <summary>
        /// The entry time uses the "g" format, the short date and short time of the current
        /// culture. For example, a ticket with Id 42 renders as "Id - 42, Total Discounts - 1,
        /// Entry Time - ..., License Plate - ...".
        /// </summary>
        public string DisplayName => $"Id - {Id}, Total Discounts - {_tibaTicketInfo.TotalDiscounts}, "
                                  + $"Entry Time - {_tibaTicketInfo.ConvertedEntryDateTime:g}, License Plate - {_tibaTicketInfo.LicensePlate}";
    }
}
