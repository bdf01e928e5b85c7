/*
 * Drives a dashboard of one lot's ParkingBase tickets, reservations and monthly parkers. The three
 * lists are fetched through the integration client, narrowed by search texts and two time-range
 * filters, shifted to display time, and published to bound properties. Loading starts on a
 * thread-pool task from the constructor, so every property write inside a load goes back to the UI
 * thread through the dispatcher. Each list has an in-progress flag that makes an overlapping load
 * return early. Row commands send a chosen ticket, reservation or monthly parker to the
 * autofilling publisher, or ask the client to reset a status and then reload the affected list.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.ParkingBase;

public class ParkingBaseIntegrationDashboardViewModel : ViewModelBase, Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase.IParkingBaseDashboardViewModel
{
    private readonly ILogger _logger;
    private readonly IParkingBaseIntegrationClient _client;
    private readonly IWpfNotificationsService _wpfNotifications;
    private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
    private readonly Lot _lot;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;

    /// <summary>
    /// Tickets and reservations each own an independent time range with its own error state;
    /// monthly parkers are loaded without any time range.
    /// </summary>
    private readonly ParkingBaseTimeRangeFilter _ticketFilter;
    private readonly ParkingBaseTimeRangeFilter _reservationFilter;

    private bool _isLoadingTickets;
    private bool _isLoadingReservations;
    private bool _isLoadingMonthlyParkers;

    private List<ParkingBaseTicket> _tickets;
    /// <summary>
    /// Null until the first load of that list finishes; after that it is true for a null or empty
    /// list and false otherwise, so "not loaded yet" stays distinct from "nothing found".
    /// </summary>
    private bool? _hasNoTickets;
    private List<ParkingBaseReservation> _reservations;
    private bool? _hasNoReservations;
    private List<ParkingBaseMonthlyParker> _monthlyParkers;
    private bool? _hasNoMonthlyParkers;

    private string _licensePlateSearchText = string.Empty;
    private string _phoneSearchText = string.Empty;
    private string _emailSearchText = string.Empty;
    /// <summary>
    /// "All" means no type restriction: LoadTicketsAsync sends a null ticket type for it instead of
    /// the text.
    /// </summary>
    private string _ticketTypeFilter = "All";

    public IEnumerable<string> AvailableTicketTypes { get; } = new[] { "All", "MONTHLY", "TRANSIENT" };
    public IEnumerable<int> AvailablePageSizes { get; } = new[] { 1, 5, 10, 15, 20, 25, 50, 100 };
    private int _ticketsItemsPerPage = 10;
    private int _reservationsItemsPerPage = 10;
    private int _monthlyParkersItemsPerPage = 10;

    private string _reservationLicensePlateSearchText = string.Empty;
    private string _reservationPhoneSearchText = string.Empty;
    private string _reservationEmailSearchText = string.Empty;

    public ParkingBaseIntegrationDashboardViewModel(
        ILogger logger,
        IParkingBaseIntegrationClient client,
        IWpfNotificationsService wpfNotifications,
        ITimeProvider timeProvider,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        Lot lot,
        IAutofillingDataPublisher autofillingDataPublisher)
    {
        _logger = logger;
        _client = client;
        _wpfNotifications = wpfNotifications;
        _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
        _lot = lot;
        _autofillingDataPublisher = autofillingDataPublisher;

        // Tickets and monthly parkers share the plate, phone and email search texts, so this
        // refresh reloads both together; it is disabled while the ticket time range is in error,
        // even though monthly parkers ignore that range.
        RefreshTicketsAndMonthlyParkersCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
        }, () => !IsTicketError);

        RefreshTicketsCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await LoadTicketsAsync();
        }, () => !IsTicketError);

        ClearLicensePlateSearchCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ClearLicensePlateSearch();
        });

        ClearPhoneSearchCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ClearPhoneSearch();
        });

        ClearEmailSearchCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ClearEmailSearch();
        });

        AutofillTicketCommand = new ErrorHandlingDelegateCommand<ParkingBaseTicket>(OnAutofillTicketCommand);
        AutofillMonthlyCommand = new ErrorHandlingDelegateCommand<ParkingBaseMonthlyParker>(OnAutofillMonthlyCommand);

        SetPriceCommand = new ErrorHandlingDelegateCommand<ParkingBaseTicket>(_ => { }, _ => false);
        LostTicketCommand = new ErrorHandlingDelegateCommand<ParkingBaseTicket>(_ => { }, _ => false);

        RefreshReservationsCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await LoadReservationsAsync();
        }, () => !IsReservationError);

        SearchReservationsCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await LoadReservationsAsync();
        }, () => !IsReservationError);

        ClearReservationLicensePlateSearchCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ClearReservationLicensePlateSearch();
        });

        ClearReservationPhoneSearchCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ClearReservationPhoneSearch();
        });

        ClearReservationEmailSearchCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ClearReservationEmailSearch();
        });

        ResetReservationFiltersCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ResetReservationFiltersAsync();
        });

        ResetStatusCommand = new ErrorHandlingDelegateCommand<ParkingBaseReservation>(async (ParkingBaseReservation reservation) => await ResetStatusAsync(reservation));
        ResetPassBackCommand = new ErrorHandlingDelegateCommand<ParkingBaseMonthlyParker>(async (ParkingBaseMonthlyParker monthly) => await ResetPassBackAsync(monthly));

        AutofillReservationCommand = new ErrorHandlingDelegateCommand<ParkingBaseReservation>(OnAutofillReservationCommand);

        // Both filters start on Today. Their Changed handlers reload only when the matching
        // command can execute, so a range in error never reaches the client.
        _ticketFilter = new ParkingBaseTimeRangeFilter(timeProvider, FilterTimeFrame.Today);
        _ticketFilter.PropertyChanged += OnTicketFilterPropertyChanged;
        _ticketFilter.Changed += () =>
        {
            if (RefreshTicketsCommand.CanExecute(null))
            {
                RefreshTicketsCommand.Execute(null);
            }
        };

        _reservationFilter = new ParkingBaseTimeRangeFilter(timeProvider, FilterTimeFrame.Today);
        _reservationFilter.PropertyChanged += OnReservationFilterPropertyChanged;
        _reservationFilter.Changed += () =>
        {
            if (RefreshReservationsCommand.CanExecute(null))
            {
                RefreshReservationsCommand.Execute(null);
            }
        };

        // The list order here is the order in which the time frames are offered for selection.
        AvailableTimeFrames = new List<FilterTimeFrame>
        {
            FilterTimeFrame.Custom,
            FilterTimeFrame.Today,
            FilterTimeFrame.Yesterday,
            FilterTimeFrame.CurrentWeek,
            FilterTimeFrame.LastWeek,
            FilterTimeFrame.CurrentMonth,
            FilterTimeFrame.LastMonth
        };

        // Fire-and-forget initial load: the constructor returns before any data arrives. Each load
        // catches its own exceptions, so a failure is logged and notified rather than lost in the
        // discarded task.
        _ = Task.Run(LoadDataAsync);
    }

    /// <summary>
    /// Each loading flag setter raises a change for this combined value only when its own value
    /// actually changed.
    /// </summary>
    public bool IsLoading => IsLoadingTickets || IsLoadingReservations || IsLoadingMonthlyParkers;
    public bool ShowTicketActions => false;

    public bool IsLoadingTickets
    {
        get => _isLoadingTickets;
        set
        {
            if (SetProperty(ref _isLoadingTickets, value))
            {
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    public bool IsLoadingReservations
    {
        get => _isLoadingReservations;
        set
        {
            if (SetProperty(ref _isLoadingReservations, value))
            {
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    public bool IsLoadingMonthlyParkers
    {
        get => _isLoadingMonthlyParkers;
        set
        {
            if (SetProperty(ref _isLoadingMonthlyParkers, value))
            {
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    /// <summary>
    /// The plate is normalized by the helper before it is stored. Setting a search text does not
    /// reload anything; the new value is used by the next refresh, search or clear.
    /// </summary>
    public string LicensePlateSearchText
    {
        get => _licensePlateSearchText;
        set
        {
            SetProperty(ref _licensePlateSearchText, ParkingBaseSearchTextHelper.CleanLicensePlate(value));
        }
    }

    public string PhoneSearchText
    {
        get => _phoneSearchText;
        set
        {
            SetProperty(ref _phoneSearchText, ParkingBaseSearchTextHelper.CleanPhoneNumber(value));
        }
    }

    /// <summary>
    /// Email text is stored as typed, unlike the plate and phone texts, which are normalized.
    /// </summary>
    public string EmailSearchText
    {
        get => _emailSearchText;
        set
        {
            SetProperty(ref _emailSearchText, value);
        }
    }

    public string TicketTypeFilter
    {
        get => _ticketTypeFilter;
        set
        {
            // A changed ticket type reloads tickets at once, as long as the ticket range is valid;
            // setting the same value again does nothing.
            if (_ticketTypeFilter != value)
            {
                _ticketTypeFilter = value;
                OnPropertyChanged(nameof(TicketTypeFilter));

                // Refresh tickets when filter changes
                if ((RefreshTicketsCommand != null) && (RefreshTicketsCommand.CanExecute(null)))
                {
                    RefreshTicketsCommand.Execute(null);
                }
            }
        }
    }

    public List<ParkingBaseTicket> Tickets
    {
        get => _tickets;
        set => SetProperty(ref _tickets, value);
    }

    public bool? HasNoTickets
    {
        get => _hasNoTickets;
        set => SetProperty(ref _hasNoTickets, value);
    }

    public List<ParkingBaseReservation> Reservations
    {
        get => _reservations;
        set => SetProperty(ref _reservations, value);
    }

    public bool? HasNoReservations
    {
        get => _hasNoReservations;
        set => SetProperty(ref _hasNoReservations, value);
    }

    public List<ParkingBaseMonthlyParker> MonthlyParkers
    {
        get => _monthlyParkers;
        set => SetProperty(ref _monthlyParkers, value);
    }

    public bool? HasNoMonthlyParkers
    {
        get => _hasNoMonthlyParkers;
        set => SetProperty(ref _hasNoMonthlyParkers, value);
    }

    public int TicketsItemsPerPage
    {
        get => _ticketsItemsPerPage;
        set => SetProperty(ref _ticketsItemsPerPage, value);
    }

    public int ReservationsItemsPerPage
    {
        get => _reservationsItemsPerPage;
        set => SetProperty(ref _reservationsItemsPerPage, value);
    }

    public int MonthlyParkersItemsPerPage
    {
        get => _monthlyParkersItemsPerPage;
        set => SetProperty(ref _monthlyParkersItemsPerPage, value);
    }

    /// <summary>
    /// The ticket time properties keep no state of their own; they read and write _ticketFilter,
    /// and change notifications come back through OnTicketFilterPropertyChanged.
    /// </summary>
    public DateTime EntryTimeFrom
    {
        get => _ticketFilter.From;
        set => _ticketFilter.From = value;
    }

    public DateTime ExitTimeTo
    {
        get => _ticketFilter.To;
        set => _ticketFilter.To = value;
    }

    public FilterTimeFrame EntryTimeSelectedTimeFrame
    {
        get => _ticketFilter.SelectedTimeFrame;
        set => _ticketFilter.SelectedTimeFrame = value;
    }

    /// <summary>
    /// Computed from the filter, so its change notification comes only from the filter's IsError
    /// event being forwarded.
    /// </summary>
    public bool IsTicketError => _ticketFilter.IsError;
    public List<FilterTimeFrame> AvailableTimeFrames { get; }

    /// <summary>
    /// Reservation range properties forward to _reservationFilter in the same way, with
    /// notifications forwarded by OnReservationFilterPropertyChanged.
    /// </summary>
    public DateTime ReservationFrom
    {
        get => _reservationFilter.From;
        set => _reservationFilter.From = value;
    }

    public DateTime ReservationTo
    {
        get => _reservationFilter.To;
        set => _reservationFilter.To = value;
    }

    public FilterTimeFrame ReservationTimeFrame
    {
        get => _reservationFilter.SelectedTimeFrame;
        set => _reservationFilter.SelectedTimeFrame = value;
    }

    public string ReservationLicensePlateSearchText
    {
        get => _reservationLicensePlateSearchText;
        set
        {
            SetProperty(ref _reservationLicensePlateSearchText, ParkingBaseSearchTextHelper.CleanLicensePlate(value));
        }
    }

    public string ReservationPhoneSearchText
    {
        get => _reservationPhoneSearchText;
        set
        {
            SetProperty(ref _reservationPhoneSearchText, ParkingBaseSearchTextHelper.CleanPhoneNumber(value));
        }
    }

    public string ReservationEmailSearchText
    {
        get => _reservationEmailSearchText;
        set
        {
            SetProperty(ref _reservationEmailSearchText, value);
        }
    }

    public bool IsReservationError => _reservationFilter.IsError;

    // Commands
    public ICommand RefreshTicketsAndMonthlyParkersCommand { get; }
    public ICommand RefreshTicketsCommand { get; }
    public ICommand ClearLicensePlateSearchCommand { get; }
    public ICommand ClearPhoneSearchCommand { get; }
    public ICommand ClearEmailSearchCommand { get; }

    public ICommand AutofillTicketCommand { get; }
    public ICommand AutofillMonthlyCommand { get; }
    public ICommand SetPriceCommand { get; }
    public ICommand LostTicketCommand { get; }

    public ICommand RefreshReservationsCommand { get; }
    public ICommand SearchReservationsCommand { get; }
    public ICommand ClearReservationLicensePlateSearchCommand { get; }
    public ICommand ClearReservationPhoneSearchCommand { get; }
    public ICommand ClearReservationEmailSearchCommand { get; }
    public ICommand ResetReservationFiltersCommand { get; }
    public ICommand AutofillReservationCommand { get; }

    public ICommand ResetStatusCommand { get; }
    public ICommand ResetPassBackCommand { get; }

    /// <summary>
    /// Runs all three loads at once. Because each load handles its own exceptions, the combined
    /// task completes even when one list fails.
    /// </summary>
    public async Task LoadDataAsync()
    {
        await Task.WhenAll(
            LoadTicketsAsync(),
            LoadMonthlyParkersAsync(),
            LoadReservationsAsync());
    }

    private async Task LoadTicketsAsync()
    {
        // A load already in progress makes this call return at once, so search texts or range
        // changes made meanwhile are applied only by the next load.
        if (IsLoadingTickets)
        {
            return;
        }

        try
        {
            // Dispatcher.Invoke is synchronous, so the flag is already set on the UI thread before
            // the request starts.
            Application.Current.Dispatcher.Invoke(() => IsLoadingTickets = true);

            // For example "MONTHLY" is passed through, while "all", "All" or blank become null and
            // request every type.
            var vendorTicketType = !string.IsNullOrWhiteSpace(TicketTypeFilter) &&
                                  !string.Equals(TicketTypeFilter, "All", StringComparison.OrdinalIgnoreCase)
                ? TicketTypeFilter
                : null;

            // Blank search texts are sent as null, so they add no criteria to the request; the
            // name criterion is never sent.
            var response = await _client.GetParkingBaseTicketsAsync(_lot.Id, licensePlate: string.IsNullOrWhiteSpace(LicensePlateSearchText) ? null : LicensePlateSearchText, email: string.IsNullOrWhiteSpace(EmailSearchText) ? null : EmailSearchText, phone: string.IsNullOrWhiteSpace(PhoneSearchText) ? null : PhoneSearchText, name: null, ticketType: vendorTicketType);

            // A response without data becomes an empty list, so the steps below never see null.
            var data = response.Data?.ToList() ?? [];

            // The range ends are converted to UTC for comparison; ToUniversalTime treats an
            // unspecified DateTime kind as local time.
            var exitUtc = new DateTimeOffset(ExitTimeTo.ToUniversalTime());
            var entryUtc = new DateTimeOffset(EntryTimeFrom.ToUniversalTime());

            // Keeps tickets whose stay overlaps the range. With a range of 08:00 to 17:00, a
            // ticket from 06:00 to 09:00 stays, one from 06:00 to 07:00 is dropped, and an open
            // ticket entered before 17:00 stays.
            data = data.Where(t =>
                t.Enter <= exitUtc &&
                (!t.Exit.HasValue || t.Exit.Value >= entryUtc)
            ).ToList();

            // The time adjustment runs after the range check, so the check compares the times
            // exactly as the client returned them.
            data = ParkingBaseTimesConverterHelper.AdjustTimes(data, _callCenterTimeOffsetProvider, _lot.TimeZone);

            // An unsuccessful response is only logged; whatever data it carried is still shown and
            // no notification is raised.
            if (!response.Success)
            {
                _logger?.LogWarning("Failed to load ParkingBase tickets. Message: {Message}", response.Message);
            }

            SetTickets(data);
        }
        catch (Exception ex)
        {
            // Any exception from the request or the processing clears the list and reports the
            // message to the user as well as the log.
            _logger?.LogError(ex, "Error occurred while loading tickets data");
            _wpfNotifications?.Error($"Failed to load tickets: {ex.Message}");
            SetTickets([]);
        }
        finally
        {
            // Runs after success or failure, so the empty flag always reflects the list just set
            // and the loading flag is always cleared.
            Application.Current.Dispatcher.Invoke(() =>
            {
                HasNoTickets = Tickets is null || Tickets.Count == 0;
                IsLoadingTickets = false;
            });
        }
    }

    private async Task LoadReservationsAsync()
    {
        if (IsLoadingReservations)
        {
            return;
        }

        try
        {
            Application.Current.Dispatcher.Invoke(() => IsLoadingReservations = true);

            // Any non-blank reservation search text switches to the search endpoint, which also
            // takes the date range; otherwise all reservations in the range are requested. Both
            // ask for a single page of up to 1000 from the start.
            var response = !string.IsNullOrWhiteSpace(ReservationEmailSearchText) || !string.IsNullOrWhiteSpace(ReservationPhoneSearchText) || !string.IsNullOrWhiteSpace(ReservationLicensePlateSearchText)
                ? await _client.SearchParkingBaseReservationsAsync(_lot.Id, string.IsNullOrWhiteSpace(ReservationLicensePlateSearchText) ? null : ReservationLicensePlateSearchText, string.IsNullOrWhiteSpace(ReservationPhoneSearchText) ? null : ReservationPhoneSearchText, string.IsNullOrWhiteSpace(ReservationEmailSearchText) ? null : ReservationEmailSearchText, ReservationFrom, ReservationTo, limit: 1000, skip: 0)
                : await _client.GetParkingBaseReservationsAsync(lotId: _lot.Id, startDateTime: ReservationFrom, endDateTime: ReservationTo, limit: 1000, skip: 0);

            // Each reservation is time-adjusted individually; a response without data yields an
            // empty list.
            var data = response.Data?.Select(reservation => ParkingBaseTimesConverterHelper.AdjustTimes(reservation, _callCenterTimeOffsetProvider, _lot.TimeZone)).ToList() ?? [];

            if (!response.Success)
            {
                _logger?.LogWarning("Failed to load ParkingBase reservations. Message: {Message}", response.Message);
            }

            SetReservations(data);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error occurred while loading ParkingBase reservations");
            _wpfNotifications?.Error($"Failed to load reservations: {ex.Message}");
            SetReservations([]);
        }
        finally
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                HasNoReservations = Reservations is null || Reservations.Count == 0;
                IsLoadingReservations = false;
            });
        }
    }

    private async Task LoadMonthlyParkersAsync()
    {
        if (IsLoadingMonthlyParkers)
        {
            return;
        }

        try
        {
            Application.Current.Dispatcher.Invoke(() => IsLoadingMonthlyParkers = true);

            // Monthly parkers reuse the ticket search texts but take no time range and no account
            // number.
            var response = await _client.GetParkingBaseMonthlyParkersAsync(
                lotId: _lot.Id,
                phone: string.IsNullOrWhiteSpace(PhoneSearchText) ? null : PhoneSearchText,
                email: string.IsNullOrWhiteSpace(EmailSearchText) ? null : EmailSearchText,
                accountNumber: null,
                licensePlate: string.IsNullOrWhiteSpace(LicensePlateSearchText) ? null : LicensePlateSearchText);

            var data = response.Data?.ToList() ?? [];

            if (!response.Success)
            {
                _logger?.LogWarning("Failed to load ParkingBase monthly parkers. Message: {Message}", response.Message);
            }

            SetMonthlyParkers(data);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error occurred while loading ParkingBase monthly parkers");
            _wpfNotifications?.Error($"Failed to load monthly parkers: {ex.Message}");
            SetMonthlyParkers([]);
        }
        finally
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                HasNoMonthlyParkers = MonthlyParkers is null || MonthlyParkers.Count == 0;
                IsLoadingMonthlyParkers = false;
            });
        }
    }

    /// <summary>
    /// Maps the filter's property names onto this view model's names so bindings on the ticket
    /// range update.
    /// </summary>
    private void OnTicketFilterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ParkingBaseTimeRangeFilter.From):
                OnPropertyChanged(nameof(EntryTimeFrom));
                break;
            case nameof(ParkingBaseTimeRangeFilter.To):
                OnPropertyChanged(nameof(ExitTimeTo));
                break;
            case nameof(ParkingBaseTimeRangeFilter.SelectedTimeFrame):
                OnPropertyChanged(nameof(EntryTimeSelectedTimeFrame));
                break;
            // A change in range validity also re-queries CanExecute on both commands that depend
            // on it; the as-casts make this take effect only for commands that derive from
            // DelegateCommand.
            case nameof(ParkingBaseTimeRangeFilter.IsError):
                OnPropertyChanged(nameof(IsTicketError));
                (RefreshTicketsCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (RefreshTicketsAndMonthlyParkersCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                break;
        }
    }

    /// <summary>
    /// Same forwarding as for tickets, using the reservation property names and the two reservation
    /// commands.
    /// </summary>
    private void OnReservationFilterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ParkingBaseTimeRangeFilter.From):
                OnPropertyChanged(nameof(ReservationFrom));
                break;
            case nameof(ParkingBaseTimeRangeFilter.To):
                OnPropertyChanged(nameof(ReservationTo));
                break;
            case nameof(ParkingBaseTimeRangeFilter.SelectedTimeFrame):
                OnPropertyChanged(nameof(ReservationTimeFrame));
                break;
            case nameof(ParkingBaseTimeRangeFilter.IsError):
                OnPropertyChanged(nameof(IsReservationError));
                (RefreshReservationsCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SearchReservationsCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                break;
        }
    }

    /// <summary>
    /// Each setter marshals the assignment to the UI thread because loads may be running on a
    /// thread-pool thread.
    /// </summary>
    private void SetTickets(List<ParkingBaseTicket> tickets)
    {
        Application.Current.Dispatcher.Invoke(() => Tickets = tickets);
    }

    private void SetReservations(List<ParkingBaseReservation> reservations)
    {
        Application.Current.Dispatcher.Invoke(() => Reservations = reservations);
    }

    private void SetMonthlyParkers(List<ParkingBaseMonthlyParker> monthlyParkers)
    {
        Application.Current.Dispatcher.Invoke(() => MonthlyParkers = monthlyParkers);
    }

    /// <summary>
    /// Clearing a shared search text reloads both lists that use it, tickets and monthly parkers.
    /// </summary>
    private async Task ClearLicensePlateSearch()
    {
        LicensePlateSearchText = string.Empty;
        await Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
    }

    private async Task ClearPhoneSearch()
    {
        PhoneSearchText = string.Empty;
        await Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
    }

    private async Task ClearEmailSearch()
    {
        EmailSearchText = string.Empty;
        await Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
    }

    /// <summary>
    /// Reservation search texts affect only reservations, so only that list is reloaded.
    /// </summary>
    private async Task ClearReservationLicensePlateSearch()
    {
        ReservationLicensePlateSearchText = string.Empty;
        await LoadReservationsAsync();
    }

    private async Task ClearReservationPhoneSearch()
    {
        ReservationPhoneSearchText = string.Empty;
        await LoadReservationsAsync();
    }

    private async Task ClearReservationEmailSearch()
    {
        ReservationEmailSearchText = string.Empty;
        await LoadReservationsAsync();
    }

    /// <summary>
    /// Clears all three reservation texts and returns the range to Today before loading. If a
    /// reservation load is already in progress, the loading guard makes this load return without
    /// fetching.
    /// </summary>
    private async Task ResetReservationFiltersAsync()
    {
        ReservationLicensePlateSearchText = string.Empty;
        ReservationPhoneSearchText = string.Empty;
        ReservationEmailSearchText = string.Empty;
        _reservationFilter.Reset(FilterTimeFrame.Today);
        await LoadReservationsAsync();
    }

    /// <summary>
    /// A null row is ignored; otherwise the ticket is published with every other autofill slot set
    /// to null.
    /// </summary>
    private void OnAutofillTicketCommand(ParkingBaseTicket ticket)
    {
        if (ticket is null)
        {
            return;
        }

        _autofillingDataPublisher.PublishParkingBaseAutofilling(
            ticketInfo: ticket,
            monthlyAccount: null,
            rate: null,
            parkingEvent: null,
            reservation: null);
    }

    /// <summary>
    /// Same pattern as for tickets, with only the reservation slot filled.
    /// </summary>
    private void OnAutofillReservationCommand(ParkingBaseReservation reservation)
    {
        if (reservation is null)
        {
            return;
        }

        _autofillingDataPublisher.PublishParkingBaseAutofilling(
            ticketInfo: null,
            monthlyAccount: null,
            rate: null,
            parkingEvent: null,
            reservation: reservation);
    }

    /// <summary>
    /// Same pattern, with only the monthly account slot filled.
    /// </summary>
    private void OnAutofillMonthlyCommand(ParkingBaseMonthlyParker monthly)
    {
        if (monthly is null)
        {
            return;
        }

        _autofillingDataPublisher.PublishParkingBaseAutofilling(
            ticketInfo: null,
            monthlyAccount: monthly,
            rate: null,
            parkingEvent: null,
            reservation: null);
    }

    /// <summary>
    /// Skips a null reservation or one with an empty ReservationId; otherwise sends
    /// VendorReservationId to the client. The list is reloaded only after a reported success; a
    /// failure just raises an error notification.
    /// </summary>
    private async Task ResetStatusAsync(ParkingBaseReservation reservation)
    {
        if (reservation is null || string.IsNullOrEmpty(reservation.ReservationId))
        {
            return;
        }

        var success = await _client.ResetReservationStatusAsync(_lot.Id, reservation.VendorReservationId, null, null);

        if (success)
        {
            _wpfNotifications?.Success("Reset Status succeeded");
            await LoadReservationsAsync();
        }
        else
        {
            _wpfNotifications?.Error("Reset Status failed");
        }
    }

    /// <summary>
    /// The permit id is sent as its string form. A successful reset reloads monthly parkers so the
    /// view shows the new state; a failure only notifies.
    /// </summary>
    private async Task ResetPassBackAsync(ParkingBaseMonthlyParker monthly)
    {
        if (monthly is null)
        {
            return;
        }

        var success = await _client.ResetMonthlyParkerPassBackAsync(
            lotId: _lot.Id,
            accountId: monthly.AccountId,
            plate: monthly.Plate,
            permitId: monthly.PermitId.ToString());

        if (success)
        {
            _wpfNotifications?.Success("Reset Pass Back succeeded");
            await LoadMonthlyParkersAsync();
        }
        else
        {
            _wpfNotifications?.Error("Reset Pass Back failed");
        }
    }
}
