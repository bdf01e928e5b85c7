/*
 * Backs a FlashParcs ticket search. The user fills any of the ticket number, name, and partial
 * card or phone digit fields, runs the search, and picks a found ticket to publish for
 * autofilling. The entry fields map one-to-one onto the command parameters, and the digit fields
 * are checked only once they are non-empty. A successful search converts ticket times using the
 * call-center offset and the lot's time zone. IsSearchEnter and IsTicketsNotFoundVisible switch
 * the view between the entry form, the result list and the not-found message, and NewSearchCommand
 * returns it to the entry state.
 */
using Microsoft.Extensions.Logging;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;

internal class FlashParcsShowTicketInfoViewModel : BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
    private readonly Lot _lot;

    private string _ticket;
    private string _cardLastFourDigits;
    private string _mobileLastFourDigits;
    private string _mobileFirstSixDigits;
    private string _lastName;
    private string _firstName;
    private List<GrmFlashParcsTicket> _tickets;
    private bool _isTicketsNotFoundVisible;
    /// <summary>
    /// Starts true so the view opens on the search entry fields; a search that finds tickets sets
    /// it to false.
    /// </summary>
    private bool _isSearchEnter = true;

    #region Properties

    public string Ticket
    {
        get => _ticket;
        set
        {
            _ticket = value;
            OnPropertyChanged(nameof(Ticket));
            // Re-raises HasErrors so the error state follows each change; the name fields below do
            // not, since they are never validated.
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public string CardLastFourDigits
    {
        get => _cardLastFourDigits;
        set
        {
            _cardLastFourDigits = value;
            OnPropertyChanged(nameof(CardLastFourDigits));
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public string MobileLastFourDigits
    {
        get => _mobileLastFourDigits;
        set
        {
            _mobileLastFourDigits = value;
            OnPropertyChanged(nameof(MobileLastFourDigits));
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public string MobileFirstSixDigits
    {
        get => _mobileFirstSixDigits;
        set
        {
            _mobileFirstSixDigits = value;
            OnPropertyChanged(nameof(MobileFirstSixDigits));
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public string LastName
    {
        get => _lastName;
        set
        {
            _lastName = value;
            OnPropertyChanged(nameof(LastName));
        }
    }

    public string FirstName
    {
        get => _firstName;
        set
        {
            _firstName = value;
            OnPropertyChanged(nameof(FirstName));
        }
    }

    public bool IsSearchEnter
    {
        get => _isSearchEnter;
        set
        {
            _isSearchEnter = value;
            OnPropertyChanged(nameof(IsSearchEnter));
        }
    }

    public List<GrmFlashParcsTicket> Tickets
    {
        get => _tickets;
        set
        {
            _tickets = value;
            OnPropertyChanged(nameof(Tickets));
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

    #endregion

    public FlashParcsShowTicketInfoViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        ILogger logger,
        IAutofillingDataPublisher autofillingDataPublisher,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        Lot lot) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _autofillingDataPublisher = autofillingDataPublisher;
        _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
        _lot = lot;
    }

    #region [ Validation ]

    public override string this[string columnName]
    {
        get
        {
            var error = string.Empty;

            // Every rule below ignores a null or empty field, so all search fields are optional
            // here.
            switch (columnName)
            {
                case nameof(Ticket):
                    // Digits only, of any length: "00123" passes and "12-3" fails.
                    if (!string.IsNullOrEmpty(Ticket) && !Ticket.All(char.IsDigit))
                    {
                        error = "Ticket should be numeric value.";
                    }
                    break;

                case nameof(MobileFirstSixDigits):
                    // Only a lower bound is checked: "12345" fails, "1234567" passes, and any
                    // non-digit fails whatever the length.
                    if (!string.IsNullOrEmpty(MobileFirstSixDigits) &&
                        (!MobileFirstSixDigits.All(char.IsDigit) || (MobileFirstSixDigits.Length < 6)))
                    {
                        error = "Should be entered a minimum 6 digits.";
                    }
                    break;

                case nameof(MobileLastFourDigits):
                    // Same rule as the card digits: at least four digits with no upper limit, so
                    // "12345" also passes.
                    if (!string.IsNullOrEmpty(MobileLastFourDigits) &&
                        (!MobileLastFourDigits.All(char.IsDigit) || (MobileLastFourDigits.Length < 4)))
                    {
                        error = "Should be entered a minimum 4 digits.";
                    }
                    break;

                case nameof(CardLastFourDigits):
                    if (!string.IsNullOrEmpty(CardLastFourDigits))
                    {
                        if (!CardLastFourDigits.All(char.IsDigit) || CardLastFourDigits.Length < 4)
                        {
                            error = "Should be entered a minimum 4 digits.";
                        }
                    }
                    break;
            }

            return error;
        }
    }

    /// <summary>
    /// Holds one message per validated field, empty where it passes; the name fields are not
    /// included.
    /// </summary>
    public override string[] ValidateProps =>
    [
        this[nameof(Ticket)],
        this[nameof(MobileFirstSixDigits)],
        this[nameof(MobileLastFourDigits)],
        this[nameof(CardLastFourDigits)]
    ];

    #endregion

    public override string CommandDisplayName => "Show Ticket Info";
    public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
    {
        // The result is null-checked and Success must be true; otherwise the tickets and view
        // flags stay as they were.
        var result = await ExecuteCommand<ShowTicketInfoRequest, TicketInfoResponse>();
        if (result?.Success == true)
        {
            // Times are converted before display; with no lot, the time zone passed is null.
            Tickets = FlashTimesConverterHelper.AdjustTimes(result.Tickets, _callCenterTimeOffsetProvider, _lot?.TimeZone);
            // Emptiness is judged on the raw result, so no tickets shows the not-found message and
            // keeps the entry form, while any ticket switches to the result list.
            var hasTickets = result.Tickets != null && result.Tickets.Any();
            IsTicketsNotFoundVisible = !hasTickets;
            IsSearchEnter = !hasTickets;
        }

        // Tracked whether or not the result reported Success, and only the ticket number is sent.
        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket, new { Ticket });
    }, CommandDisplayName);

    /// <summary>
    /// Each read of these command properties builds a new command object. This one restores the
    /// starting state: the entry form is visible, and the results and the not-found message are
    /// cleared.
    /// </summary>
    public ICommand NewSearchCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsSearchEnter = true;
        Tickets = null;
        IsTicketsNotFoundVisible = false;
    });

    /// <summary>
    /// Same search and view switching as ApplyCommand, but without the loading wrapper or
    /// analytics.
    /// </summary>
    public ICommand ShowCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        var result = await ExecuteCommand<ShowTicketInfoRequest, TicketInfoResponse>();

        if (result?.Success == true)
        {
            Tickets = FlashTimesConverterHelper.AdjustTimes(result.Tickets, _callCenterTimeOffsetProvider, _lot?.TimeZone);
            var hasTickets = result.Tickets != null && result.Tickets.Any();
            IsTicketsNotFoundVisible = !hasTickets;
            IsSearchEnter = !hasTickets;
        }
    });

    /// <summary>
    /// Maps the chosen result row to autofilling data, with TicketId turned into text, and
    /// publishes it with the other three slots null.
    /// </summary>
    public ICommand AutofillCommand => new ErrorHandlingDelegateCommand<GrmFlashParcsTicket>((ticket) =>
    {
        var data = new FlashParcsMappingShowTicketInfoResult
        {
            TicketId = ticket.TicketId.ToString(),
            TicketNumber = ticket.TicketNumber,
            Arrived = ticket.Arrived,
            Departed = ticket.Departed,
            CustomerName = ticket.CustomerName,
            PhoneNumber = ticket.PhoneNumber,
        };

        _autofillingDataPublisher.PublishFlashAutofilling(showTicketInfoResult: data,
            setLostTicketParams: null,
            validateTicketParams: null,
            passBackSearcParams: null);
    });

    /// <summary>
    /// Copies the six entry fields exactly as typed, nulls and empty strings included, with no
    /// trimming.
    /// </summary>
    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        return new FlashParcsShowTicketInfoCommandParams
        {
            Ticket = Ticket,
            FirstName = FirstName,
            LastName = LastName,
            MobileFirstSixDigits = MobileFirstSixDigits,
            MobileLastFourDigits = MobileLastFourDigits,
            CardLastFourDigits = CardLastFourDigits
        };
    }
}
