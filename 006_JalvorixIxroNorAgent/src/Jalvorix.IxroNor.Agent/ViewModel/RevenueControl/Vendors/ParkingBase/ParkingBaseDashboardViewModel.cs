/*
 * Loads three lists from a revenue-control backend for one parking lot: tickets, monthly parkers
 * and reservations. Each loader sends a ParkingBaseCommand with a string parameter dictionary
 * through ExecuteCommand, deserializes the JSON reply, shifts the times with the call-center
 * offset and the lot's time zone, and assigns the result on the UI dispatcher. Two
 * ParkingBaseTimeRangeFilter instances set the date windows for tickets and reservations. Their
 * Changed events start reloads, and their PropertyChanged events are raised again under this view
 * model's property names. Per-list loading flags drop overlapping loads and combine into
 * IsLoading. Row commands either send one backend action or pass a record to the autofilling
 * publisher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.Converters;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

public class ParkingBaseDashboardViewModel : BaseRevenueControlRequestViewModel, IDisposable, IParkingBaseDashboardViewModel
{
    /// <summary>
    /// Passed with the lot's time zone to every AdjustTimes call, so displayed times are shifted
    /// after the data arrives.
    /// </summary>
    private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
    /// <summary>
    /// Only its TimeZone is read here, once in each loader.
    /// </summary>
    private readonly Lot _lot;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;

    /// <summary>
    /// Each flag is true while its loader runs. A loader that finds its flag already set returns at
    /// once, so a refresh during a load is dropped, not queued.
    /// </summary>
    private bool _isLoadingTickets;
    private bool _isLoadingMonthlyParkers;
    private bool _isLoadingReservations;
    /// <summary>
    /// Each list is replaced whole by its Set method and never changed in place. Dispose sets all
    /// three to null.
    /// </summary>
    private List<ParkingBaseTicket> _tickets;
    private List<ParkingBaseMonthlyParker> _monthlyParkers;
    private List<ParkingBaseReservation> _reservations;
    
    /// <summary>
    /// The ticket window filters the fetched tickets on the client side. The reservation window is
    /// sent to the server as StartDateTime and EndDateTime.
    /// </summary>
    private readonly ParkingBaseTimeRangeFilter _ticketFilter;
    private readonly ParkingBaseTimeRangeFilter _reservationFilter;
    
    /// <summary>
    /// Shared by the ticket and monthly-parker loads. Changing them does not reload anything until
    /// a refresh or clear command runs.
    /// </summary>
    private string _licensePlateSearchText = string.Empty;
    private string _phoneSearchText = string.Empty;
    private string _emailSearchText = string.Empty;
    /// <summary>
    /// "All" is a sentinel that LoadTicketsAsync leaves out of the request.
    /// </summary>
    private string _ticketTypeFilter = "All";

    /// <summary>
    /// These stay null until the first load of their list finishes. After that they are true when
    /// the list is null or empty.
    /// </summary>
    private bool? _hasNoTickets;
    private bool? _hasNoMonthlyParkers;
    private bool? _hasNoReservations;

    /// <summary>
    /// The per-page defaults below (10) are in this list.
    /// </summary>
    public IEnumerable<int> AvailablePageSizes { get; } = [1, 5, 10, 15, 20, 25, 50, 100];

    public IEnumerable<string> AvailableTicketTypes { get; } = ["All", "MONTHLY", "TRANSIENT"];

    /// <summary>
    /// None of the loaders in this class read these values. They are only stored and raised to
    /// bindings.
    /// </summary>
    private int _ticketsItemsPerPage = 10;
    private int _monthlyParkersItemsPerPage = 10;
    private int _reservationsItemsPerPage = 10;

    /// <summary>
    /// Reservation searches have their own text fields, so they don't affect the ticket and
    /// monthly-parker searches, and the reverse.
    /// </summary>
    private string _reservationLicensePlateSearchText = string.Empty;
    private string _reservationPhoneSearchText = string.Empty;
    private string _reservationEmailSearchText = string.Empty;
    
    /// <summary>
    /// Every command is built before the filters, so the filter handlers can already call
    /// RefreshTicketsCommand and RefreshReservationsCommand when the filters exist.
    /// </summary>
    public ParkingBaseDashboardViewModel(ILogger logger, IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings, IWpfNotificationsService wpfNotifications,
        ITimeProvider timeProvider, ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, Lot lot,
        IAutofillingDataPublisher autofillingDataPublisher) : base(revenueControlClient, revenueControlSettings,
        wpfNotifications, logger)
    {
        _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
        _lot = lot;
        _autofillingDataPublisher = autofillingDataPublisher;
        
        // Monthly parkers ignore the date window, but this command shares the ticket filter's
        // error guard. It is disabled while the ticket range is invalid.
        RefreshTicketsAndMonthlyParkersCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
        }, () => !IsTicketError);

        RefreshTicketsCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await LoadTicketsAsync();
        }, () => !IsTicketError);

        // The clear commands have no CanExecute predicate, so they run even while a filter is in
        // error.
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

        // LostTicket, SetPrice, ResetStatus and ResetPassBack each send one backend action for the
        // row passed as the command parameter. A null row is ignored.
        LostTicketCommand = new ErrorHandlingDelegateCommand<ParkingBaseTicket>(async ticket =>
        {
            await LostTicketAsync(ticket);
        });

        SetPriceCommand = new ErrorHandlingDelegateCommand<ParkingBaseTicket>(async ticket =>
        {
            await SetPriceAsync(ticket);
        });

        // Refresh and Search both call LoadReservationsAsync. That method picks GetReservations or
        // SearchReservations from the search fields, so the two commands behave the same.
        RefreshReservationsCommand = new ErrorHandlingDelegateCommand(async () =>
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
        
        SearchReservationsCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await LoadReservationsAsync();
        }, () => !IsReservationError);
        
        // Unlike Search, reset has no error predicate, because resetting the filter is how an
        // invalid range is cleared.
        ResetReservationFiltersCommand = new ErrorHandlingDelegateCommand(async () =>
        {
            await ResetReservationFiltersAsync();
        });
        
        ResetStatusCommand = new ErrorHandlingDelegateCommand<ParkingBaseReservation>(async (reservation) =>
        {
            await ResetStatusAsync(reservation);
        });
        
        // The three autofill commands only publish the chosen record and make no backend request.
        AutofillTicketCommand = new ErrorHandlingDelegateCommand<ParkingBaseTicket>(async ticket =>
        {
            await OnAutofillTicketCommandAsync(ticket);
        });

        AutofillMonthlyCommand = new ErrorHandlingDelegateCommand<ParkingBaseMonthlyParker>(async monthly =>
        {
            await OnAutofillMonthlyCommandAsync(monthly);
        });

        AutofillReservationCommand = new ErrorHandlingDelegateCommand<ParkingBaseReservation>(async reservation =>
        {
            await OnAutofillReservationCommandAsync(reservation);
        });
        
        ResetPassBackCommand = new ErrorHandlingDelegateCommand<ParkingBaseMonthlyParker>(async monthly =>
        {
            await ResetPassBackAsync(monthly);
        });

        // Both filters start at Today. PropertyChanged is forwarded to bindings, and Changed
        // triggers a reload through the matching refresh command.
        _ticketFilter = new ParkingBaseTimeRangeFilter(timeProvider, FilterTimeFrame.Today);
        _ticketFilter.PropertyChanged += OnTicketFilterPropertyChanged;
        _ticketFilter.Changed += OnTicketFilterChanged;

        _reservationFilter = new ParkingBaseTimeRangeFilter(timeProvider, FilterTimeFrame.Today);
        _reservationFilter.PropertyChanged += OnReservationFilterPropertyChanged;
        _reservationFilter.Changed += OnReservationFilterChanged;

        // Custom is listed first. The fixed ranges follow in order from the shortest and most
        // recent.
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

        // The initial load is started on the thread pool and not awaited. Every UI-bound write in
        // the loaders goes through Dispatcher.Invoke for this reason.
        Task.Run(LoadDataAsync);
    }

    /// <summary>
    /// Runs through the command, not LoadReservationsAsync directly, so an invalid range
    /// (CanExecute false) skips the reload and the command's error handling applies.
    /// </summary>
    private void OnReservationFilterChanged()
    {
        if (RefreshReservationsCommand.CanExecute(null))
        {
            RefreshReservationsCommand.Execute(null);
        }
    }

    /// <summary>
    /// Same pattern as the reservation handler: a change to the ticket window reloads tickets only,
    /// not monthly parkers.
    /// </summary>
    private void OnTicketFilterChanged()
    {
        if (RefreshTicketsCommand.CanExecute(null))
        {
            RefreshTicketsCommand.Execute(null);
        }
    }

    /// <summary>
    /// Derived value. Each loading setter raises it when its own flag actually changes.
    /// </summary>
    public bool IsLoading => IsLoadingTickets || IsLoadingMonthlyParkers || IsLoadingReservations;

    /// <summary>
    /// Constant true, so ticket action buttons are always shown.
    /// </summary>
    public bool ShowTicketActions => true;

    public bool IsLoadingTickets
    {
        get => _isLoadingTickets;
        set
        {
            // SetProperty returns false when the value is unchanged, which avoids a redundant
            // IsLoading notification.
            if (SetProperty(ref _isLoadingTickets, value))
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

    public string LicensePlateSearchText
    {
        get => _licensePlateSearchText;
        // The value is normalized by CleanLicensePlate before it is stored, so the getter can
        // return text different from what was typed.
        set => SetProperty(ref _licensePlateSearchText, ParkingBaseSearchTextHelper.CleanLicensePlate(value));
    }

    public string PhoneSearchText
    {
        get => _phoneSearchText;
        // Phone input is normalized the same way through CleanPhoneNumber.
        set => SetProperty(ref _phoneSearchText, ParkingBaseSearchTextHelper.CleanPhoneNumber(value));
    }

    public string EmailSearchText
    {
        get => _emailSearchText;
        // Email is stored exactly as entered.
        set => SetProperty(ref _emailSearchText, value);
    }

    /// <summary>
    /// Unlike the search texts, changing the type reloads tickets at once. Monthly parkers are not
    /// reloaded, and nothing reloads while the ticket range is in error.
    /// </summary>
    public string TicketTypeFilter
    {
        get => _ticketTypeFilter;
        set
        {
            // The field is set by hand instead of through SetProperty, so the refresh runs only
            // after the notification and only on a real change.
            if (_ticketTypeFilter != value)
            {
                _ticketTypeFilter = value;
                OnPropertyChanged(nameof(TicketTypeFilter));
                if (RefreshTicketsCommand.CanExecute(null))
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
   
    /// <summary>
    /// Nullable result written in each loader's finally block, together with clearing the loading
    /// flag.
    /// </summary>
    public bool? HasNoTickets
    {
        get => _hasNoTickets;
        set => SetProperty(ref _hasNoTickets, value);
    }
    
    public bool? HasNoMonthlyParkers
    {
        get => _hasNoMonthlyParkers;
        set => SetProperty(ref _hasNoMonthlyParkers, value);
    }
    
    public List<ParkingBaseMonthlyParker> MonthlyParkers
    {
        get => _monthlyParkers;
        set => SetProperty(ref _monthlyParkers, value);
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
    
    /// <summary>
    /// The three page sizes are independent of one another and don't trigger loads.
    /// </summary>
    public int TicketsItemsPerPage
    {
        get => _ticketsItemsPerPage;
        set => SetProperty(ref _ticketsItemsPerPage, value);
    }

    public int MonthlyParkersItemsPerPage
    {
        get => _monthlyParkersItemsPerPage;
        set => SetProperty(ref _monthlyParkersItemsPerPage, value);
    }
    
    public int ReservationsItemsPerPage
    {
        get => _reservationsItemsPerPage;
        set => SetProperty(ref _reservationsItemsPerPage, value);
    }

    /// <summary>
    /// A pass-through to the filter. The filter raises PropertyChanged and
    /// OnReservationFilterPropertyChanged raises it again as ReservationFrom, so this setter raises
    /// nothing itself.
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

    /// <summary>
    /// The list is built in the constructor and the same one serves both filters.
    /// </summary>
    public List<FilterTimeFrame> AvailableTimeFrames { get; private set; }

    public string ReservationLicensePlateSearchText
    {
        get => _reservationLicensePlateSearchText;
        set => SetProperty(ref _reservationLicensePlateSearchText, ParkingBaseSearchTextHelper.CleanLicensePlate(value));
    }

    public string ReservationPhoneSearchText
    {
        get => _reservationPhoneSearchText;
        set => SetProperty(ref _reservationPhoneSearchText, ParkingBaseSearchTextHelper.CleanPhoneNumber(value));
    }

    public string ReservationEmailSearchText
    {
        get => _reservationEmailSearchText;
        set => SetProperty(ref _reservationEmailSearchText, value);
    }
    
    /// <summary>
    /// Lower bound of the ticket overlap test in LoadTicketsAsync. Despite the name it is compared
    /// with exit times.
    /// </summary>
    public DateTime EntryTimeFrom
    {
        get => _ticketFilter.From;
        set => _ticketFilter.From = value;
    }

    /// <summary>
    /// Upper bound of the ticket overlap test. It is compared with entry times.
    /// </summary>
    public DateTime ExitTimeTo
    {
        get => _ticketFilter.To;
        set => _ticketFilter.To = value;
    }

    /// <summary>
    /// These mirror the filters and act as the CanExecute predicates. A change reaches bindings
    /// through the IsError case in the filter handlers.
    /// </summary>
    public bool IsReservationError => _reservationFilter.IsError;

    public bool IsTicketError => _ticketFilter.IsError;

    /// <summary>
    /// Selecting a time frame in the filter presumably rewrites From and To, and those changes come
    /// back through the forwarding handler.
    /// </summary>
    public FilterTimeFrame ReservationTimeFrame
    {
        get => _reservationFilter.SelectedTimeFrame;
        set => _reservationFilter.SelectedTimeFrame = value;
    }

    public FilterTimeFrame EntryTimeSelectedTimeFrame
    {
        get => _ticketFilter.SelectedTimeFrame;
        set => _ticketFilter.SelectedTimeFrame = value;
    }

    public ICommand RefreshReservationsCommand { get; }
    
    public ICommand ClearReservationLicensePlateSearchCommand { get; }
    public ICommand ClearReservationPhoneSearchCommand { get; }
    public ICommand ClearReservationEmailSearchCommand { get; }
    public ICommand SearchReservationsCommand { get; }
    public ICommand RefreshTicketsAndMonthlyParkersCommand { get; }
    public ICommand RefreshTicketsCommand { get; }
    public ICommand ClearLicensePlateSearchCommand { get; }
    public ICommand ClearPhoneSearchCommand { get; }
    public ICommand ClearEmailSearchCommand { get; }
    public ICommand LostTicketCommand { get; }
    public ICommand SetPriceCommand { get; }
    public ICommand ResetStatusCommand { get; }
    public ICommand ResetReservationFiltersCommand { get; }
    public ICommand AutofillTicketCommand { get; }
    public ICommand AutofillMonthlyCommand { get; }
    public ICommand AutofillReservationCommand { get; }
    public ICommand ResetPassBackCommand { get; }


    /// <summary>
    /// The three loads run at the same time. Each one catches exceptions from its own body and
    /// empties its list, so one failing does not keep the others from finishing.
    /// </summary>
    public async Task LoadDataAsync()
    {
        await Task.WhenAll(
            LoadTicketsAsync(),
            LoadMonthlyParkersAsync(),
            LoadReservationsAsync()
        );
    }

    
    private async Task LoadTicketsAsync()
    {
        // Read without locking. The flag is set through Dispatcher.Invoke just below, so two calls
        // close together can both pass this check.
        if (IsLoadingTickets)
        {
            _logger?.LogDebug("Tickets loading already in progress, skipping");
            return;
        }

        try
        {
            // Dispatcher.Invoke is synchronous, so the flag is already true on the UI thread
            // before the request is sent.
            Application.Current.Dispatcher.Invoke(() => IsLoadingTickets = true);
            _logger?.LogInformation("Loading tickets data started");

            // Every key is sent, with an empty string when unused. Filled search fields only
            // replace values here.
            var parameters = new Dictionary<string, string>
            {
                ["Phone"] = string.Empty,
                ["Email"] = string.Empty,
                ["ByDate"] = string.Empty,
                ["LicensePlate"] = string.Empty,
                ["TicketType"] = string.Empty
            };
            
            if (!string.IsNullOrWhiteSpace(LicensePlateSearchText))
            {
                parameters["LicensePlate"] = LicensePlateSearchText;
            }
            
            if (!string.IsNullOrWhiteSpace(PhoneSearchText))
            {
                parameters["Phone"] = PhoneSearchText;
            }
            
            if (!string.IsNullOrWhiteSpace(EmailSearchText))
            {
                parameters["Email"] = EmailSearchText;
            }

            // "All" is matched ignoring case and then left as an empty TicketType. For example,
            // "MONTHLY" is sent as is, while "all" sends "".
            if (!string.IsNullOrWhiteSpace(TicketTypeFilter) && !string.Equals(TicketTypeFilter, "All", StringComparison.OrdinalIgnoreCase))
            {
                parameters["TicketType"] = TicketTypeFilter;
            }
            
            var response = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(
                new ParkingBaseExecuteActionCommandParams
                {
                    Command = ParkingBaseCommand.GetTickets,
                    Parameters = parameters
                },
                "Get Tickets", false);

            // Success needs both the flag and non-empty content. Any other reply falls to the else
            // branch and shows an empty list.
            if (response?.Success == true && !string.IsNullOrEmpty(response.ResponseContent))
            {
                var allTickets = DeserializeListOrEmpty<ParkingBaseTicket>(response.ResponseContent);
                _logger?.LogInformation("Received {Count} tickets from server", allTickets.Count);
                
                // The ticket is kept if its stay overlaps the window. With a window of
                // 08:00–18:00: entered 07:00 and exited 09:00 is kept, entered 06:00 with no exit
                // is kept, entered 19:00 is dropped, and exited 07:30 is dropped. Both bounds go
                // through ToUniversalTime, so DateTimeOffset compares instants.
                var exitUtc = new DateTimeOffset(ExitTimeTo.ToUniversalTime());
                var entryUtc = new DateTimeOffset(EntryTimeFrom.ToUniversalTime());
                allTickets = allTickets
                    .Where(t => t.Enter <= exitUtc && (!t.Exit.HasValue || t.Exit.Value >= entryUtc))
                    .ToList();
                
                // Times are adjusted only after filtering, so the overlap test compares the
                // server's raw values against UTC bounds.
                allTickets = ParkingBaseTimesConverterHelper.AdjustTimes(allTickets, _callCenterTimeOffsetProvider, _lot.TimeZone);
                _logger?.LogDebug("Filtered to {Count} tickets within date range", allTickets.Count);
                
                SetTickets(allTickets);
            }
            else
            {
                // A failed or empty reply replaces the list with an empty one, so earlier results
                // are not left on screen.
                SetTickets(new List<ParkingBaseTicket>());
                _logger?.LogWarning("Failed to load tickets. Response success: {Success}, Content length: {Length}", 
                    response?.Success, response?.ResponseContent?.Length ?? 0);
            }
            
        }
        catch (Exception ex)
        {
            // The user sees the exception message in a notification, and the list is emptied the
            // same way as on a failed reply.
            _logger?.LogError(ex, "Error occurred while loading tickets data");
            _wpfNotifications?.Error($"Failed to load tickets: {ex.Message}");
            SetTickets(new List<ParkingBaseTicket>());
        }
        finally
        {
            // Runs on every path, including the early failures. HasNoTickets is computed from the
            // list just assigned, in the same dispatcher call that clears the flag.
            Application.Current.Dispatcher.Invoke(() =>
            {
                HasNoTickets = Tickets == null || Tickets.Count == 0;
                IsLoadingTickets = false;
            });
            _logger?.LogInformation("Loading tickets data completed");
        }
    }

    /// <summary>
    /// Same shape as LoadTicketsAsync but without date filtering or ticket type. AccountNumber is
    /// always sent empty.
    /// </summary>
    private async Task LoadMonthlyParkersAsync()
    {
        if (IsLoadingMonthlyParkers)
        {
            _logger?.LogDebug("Monthly parkers loading already in progress, skipping");
            return;
        }

        try
        {
            Application.Current.Dispatcher.Invoke(() => IsLoadingMonthlyParkers = true);
            _logger?.LogInformation("Loading monthly parkers data started");

            var parameters = new Dictionary<string, string>
            {
                ["Email"] = string.Empty,
                ["LicensePlate"] = string.Empty,
                ["Phone"] = string.Empty,
                ["AccountNumber"] = string.Empty,
            };
            
            if (!string.IsNullOrWhiteSpace(LicensePlateSearchText))
            {
                parameters["LicensePlate"] = LicensePlateSearchText;
            }
            
            if (!string.IsNullOrWhiteSpace(PhoneSearchText))
            {
                parameters["Phone"] = PhoneSearchText;
            }
            
            if (!string.IsNullOrWhiteSpace(EmailSearchText))
            {
                parameters["Email"] = EmailSearchText;
            }
            
            // The {@Parameters} template asks the logger to write the dictionary as a structured
            // object.
            _logger?.LogDebug("Sending request for monthly parkers with parameters: {@Parameters}", parameters);
            
            var response = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(
                new ParkingBaseExecuteActionCommandParams 
                { 
                    Command = ParkingBaseCommand.GetMonthlyParkers,
                    Parameters = parameters
                }, 
                "Get Monthly Parkers", false);

            if (response?.Success == true && !string.IsNullOrEmpty(response.ResponseContent))
            {
                var monthlyParkers = DeserializeListOrEmpty<ParkingBaseMonthlyParker>(response.ResponseContent);
                _logger?.LogInformation("Received {Count} monthly parkers from server", monthlyParkers.Count);
                
                // Each parker is adjusted on its own, while tickets are passed to AdjustTimes as a
                // whole list.
                monthlyParkers = monthlyParkers.Select(mp => ParkingBaseTimesConverterHelper.AdjustTimes(mp, _callCenterTimeOffsetProvider, _lot.TimeZone)).ToList();
                SetMonthlyParkers(monthlyParkers);
            }
            else
            {
                SetMonthlyParkers(new List<ParkingBaseMonthlyParker>());
                _logger?.LogWarning("Failed to load monthly parkers. Response success: {Success}, Content length: {Length}", 
                    response?.Success, response?.ResponseContent?.Length ?? 0);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error occurred while loading monthly parkers data");
            _wpfNotifications?.Error($"Failed to load monthly parkers: {ex.Message}");
            SetMonthlyParkers(new List<ParkingBaseMonthlyParker>());
        }
        finally
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                HasNoMonthlyParkers = MonthlyParkers == null || MonthlyParkers.Count == 0;
                IsLoadingMonthlyParkers = false;
            });
            _logger?.LogInformation("Loading monthly parkers data completed");
        }
    }

    /// <summary>
    /// Unlike tickets, the date window goes to the server, and the command changes with whether any
    /// reservation search field is filled.
    /// </summary>
    private async Task LoadReservationsAsync()
    {
        if (IsLoadingReservations)
        {
            _logger?.LogDebug("Reservations loading already in progress, skipping");
            return;
        }

        try
        {
            Application.Current.Dispatcher.Invoke(() => IsLoadingReservations = true);
            _logger?.LogInformation("Loading reservations data started");

            // Whitespace-only fields count as empty, so a search is used only when at least one
            // field has real text.
            var hasSearchParameters = !string.IsNullOrWhiteSpace(ReservationEmailSearchText) ||
                                      !string.IsNullOrWhiteSpace(ReservationPhoneSearchText) ||
                                      !string.IsNullOrWhiteSpace(ReservationLicensePlateSearchText);

            // Both branches send the range in round-trip "o" format, for example
            // 2000-01-01T00:00:00.0000000 followed by any offset for the DateTime's Kind. Limit
            // and Skip are always empty.
            var parameters = new Dictionary<string, string>
            {
                ["Limit"] = string.Empty,
                ["Skip"] = string.Empty,
                ["StartDateTime"] = ReservationFrom.ToString("o"),
                ["EndDateTime"] = ReservationTo.ToString("o")
            };

            ParkingBaseCommand command;

            // A search adds six more keys, with blank or unused fields sent as empty strings.
            // Without search text, only the range keys are sent with GetReservations.
            if (hasSearchParameters)
            {
                command = ParkingBaseCommand.SearchReservations;
                parameters.Add("Email", string.IsNullOrWhiteSpace(ReservationEmailSearchText) ? String.Empty : ReservationEmailSearchText);
                parameters.Add("PhoneNumber", string.IsNullOrWhiteSpace(ReservationPhoneSearchText) ? String.Empty : ReservationPhoneSearchText);
                parameters.Add("LicencePlate", string.IsNullOrWhiteSpace(ReservationLicensePlateSearchText) ? String.Empty : ReservationLicensePlateSearchText);
                parameters.Add("ReservationCompany", String.Empty);
                parameters.Add("ReservationCode", String.Empty);
                parameters.Add("Pan", string.Empty);
            }
            else
            {
                command = ParkingBaseCommand.GetReservations;
            }

            _logger?.LogDebug("Sending request for reservations with command: {Command}, parameters: {@Parameters}", 
                command, parameters);
            
            var response = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(
                new ParkingBaseExecuteActionCommandParams
                {
                    Command = command,
                    Parameters = parameters
                },
                command == ParkingBaseCommand.GetReservations ? "Get Reservations" : "Search Reservations", false);

            if (response?.Success == true && !string.IsNullOrEmpty(response.ResponseContent))
            {
                var reservations = DeserializeListOrEmpty<ParkingBaseReservation>(response.ResponseContent);
                _logger?.LogInformation("Received {Count} reservations from server", reservations.Count);
                
                // Times are adjusted per reservation after deserialization. No client-side date
                // filter is applied, because the server got the range.
                reservations = reservations.Select(r => ParkingBaseTimesConverterHelper.AdjustTimes(r, _callCenterTimeOffsetProvider, _lot.TimeZone)).ToList();
                SetReservations(reservations);
            }
            else
            {
                SetReservations(new List<ParkingBaseReservation>());
                _logger?.LogWarning("Failed to load reservations. Response success: {Success}, Content length: {Length}", 
                    response?.Success, response?.ResponseContent?.Length ?? 0);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error occurred while loading reservations data");
            _wpfNotifications?.Error($"Failed to load reservations: {ex.Message}");
            SetReservations(new List<ParkingBaseReservation>());
        }
        finally
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                HasNoReservations = Reservations == null || Reservations.Count == 0;
                IsLoadingReservations = false;
            });
            _logger?.LogInformation("Loading reservations data completed");
        }
    }
    
    /// <summary>
    /// Filter property names are mapped to the names the view binds to. An unlisted name is
    /// ignored.
    /// </summary>
    private void OnTicketFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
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
            case nameof(ParkingBaseTimeRangeFilter.IsError):
                // The casts give null when a command is not a DelegateCommand, and then CanExecute
                // is not re-queried for that command.
                OnPropertyChanged(nameof(IsTicketError));
                (RefreshTicketsCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (RefreshTicketsAndMonthlyParkersCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                break;
        }
    }

    /// <summary>
    /// Same mapping for the reservation filter, with IsError re-querying the Refresh and Search
    /// commands.
    /// </summary>
    private void OnReservationFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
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
    /// The three Set methods wait on the UI thread until the assignment is done, so the finally
    /// blocks that follow see the new list.
    /// </summary>
    private void SetTickets(List<ParkingBaseTicket> tickets)
    {
        Application.Current.Dispatcher.Invoke(() => Tickets = tickets);
    }

    private void SetMonthlyParkers(List<ParkingBaseMonthlyParker> monthlyParkers)
    {
        Application.Current.Dispatcher.Invoke(() => MonthlyParkers = monthlyParkers);
    }

    private void SetReservations(List<ParkingBaseReservation> reservations)
    {
        Application.Current.Dispatcher.Invoke(() => Reservations = reservations);
    }

    /// <summary>
    /// The text is emptied first, then both lists reload. If a loader is already running it returns
    /// at once, so the cleared value applies on the next load.
    /// </summary>
    private Task ClearLicensePlateSearch()
    {
        LicensePlateSearchText = string.Empty;
        return Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
    }

    private Task ClearPhoneSearch()
    {
        PhoneSearchText = string.Empty;
        return Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
    }

    private Task ClearEmailSearch()
    {
        EmailSearchText = string.Empty;
        return Task.WhenAll(LoadTicketsAsync(), LoadMonthlyParkersAsync());
    }

    /// <summary>
    /// Reservation clears reload only reservations. Clearing the last non-empty field switches the
    /// next load back to GetReservations.
    /// </summary>
    private Task ClearReservationLicensePlateSearch()
    {
        ReservationLicensePlateSearchText = string.Empty;
        return LoadReservationsAsync();
    }

    private Task ClearReservationPhoneSearch()
    {
        ReservationPhoneSearchText = string.Empty;
        return LoadReservationsAsync();
    }

    private Task ClearReservationEmailSearch()
    {
        ReservationEmailSearchText = string.Empty;
        return LoadReservationsAsync();
    }

    /// <summary>
    /// The search texts are cleared before the filter reset, so any load that follows, including
    /// the explicit one below, sees empty search fields.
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
    /// The ticket's own fields are copied into ParkingInfo. RateId is always null and Value takes
    /// the ticket's TotalDue.
    /// </summary>
    private async Task LostTicketAsync(ParkingBaseTicket ticket)
    {
        if (ticket == null) return;

        var request = new ParkingBaseSetLostTicketCommandParams
        {
            ParkingInfo = new ParkingBaseParkingInfo
            {
                AccountId = ticket.AccountId,
                AccountNumber = ticket.AccountNumber,
                Color = ticket.Color,
                Email = ticket.Email,
                Enter = ticket.Enter,
                Exit = ticket.Exit,
                Make = ticket.Make,
                Monthly = ticket.Monthly,
                Name = ticket.Name,
                PermitId = ticket.PermitId,
                PermitNumber = ticket.PermitNumber,
                Phone = ticket.Phone,
                Plate = ticket.Plate,
                RateId = null,
                Value = ticket.TotalDue
            }
        };

        await ExecuteCommand<SetLostTicketRequest>(request, "Set Lost Ticket", true, true);
    }

    /// <summary>
    /// A ticket whose TicketId is Guid.Empty sends nothing. The id is sent in Guid's default
    /// hyphenated format.
    /// </summary>
    private async Task SetPriceAsync(ParkingBaseTicket ticket)
    {
        if (ticket == null || ticket.TicketId == Guid.Empty) return;

        var request = new ParkingBaseExecuteActionCommandParams
        {
            Command = ParkingBaseCommand.SendToKiosk,
            Parameters = new Dictionary<string, string>
            {
                ["TicketId"] = ticket.TicketId.ToString()
            }
        };

        await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(request, "Set Price", true);
    }

    /// <summary>
    /// The guard checks ReservationId, while the ReservationCode sent is VendorReservationId.
    /// PermitId and VehicleId go out empty.
    /// </summary>
    private async Task ResetStatusAsync(ParkingBaseReservation reservation)
    {
        if (reservation == null || string.IsNullOrEmpty(reservation.ReservationId)) return;

        var request = new ParkingBaseExecuteActionCommandParams
        {
            Command = ParkingBaseCommand.ResetStatus,
            Parameters = new Dictionary<string, string>
            {
                ["ReservationCode"] = reservation.VendorReservationId,
                ["PermitId"] = string.Empty,
                ["VehicleId"] = String.Empty
            }
        };

        await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(request, "Reset Status", true);
    }
    
    /// <summary>
    /// The JSON literal "null" becomes an empty list, and malformed JSON (JsonException) becomes an
    /// empty list too. Other exceptions reach the calling loader's catch block.
    /// </summary>
    private List<T> DeserializeListOrEmpty<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<List<T>>(json, ParkingBaseParksConverter.JsonDefaultOptions) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// The list setters run on the calling thread and raise PropertyChanged there. Detaching the
    /// filter handlers stops filter events from reaching this object.
    /// </summary>
    public void Dispose()
    {
        Tickets = null;
        MonthlyParkers = null;
        Reservations = null;

        _ticketFilter.PropertyChanged -= OnTicketFilterPropertyChanged;
        _ticketFilter.Changed -= OnTicketFilterChanged;
        _reservationFilter.PropertyChanged -= OnReservationFilterPropertyChanged;
        _reservationFilter.Changed -= OnReservationFilterChanged;

        _logger?.LogInformation("ParkingBaseDashboardViewModel disposed");
    }
    
    /// <summary>
    /// The ticket goes in the first of the publisher's five slots. The autofill methods in this
    /// class never fill the third and fourth slots.
    /// </summary>
    private Task OnAutofillTicketCommandAsync(ParkingBaseTicket ticket)
    {
        if (ticket == null)
        {
            _logger?.LogWarning("Autofill ticket called with null ticket");
            return Task.CompletedTask;
        }

        _logger?.LogInformation("Autofilling ticket with ticket number: {TicketNumber}", ticket.TicketNumber);
        _autofillingDataPublisher.PublishParkingBaseAutofilling(ticket, null, null, null, null);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// The monthly parker goes in the second slot and all others are null. The method completes
    /// synchronously.
    /// </summary>
    private Task OnAutofillMonthlyCommandAsync(ParkingBaseMonthlyParker monthly)
    {
        if (monthly == null)
        {
            _logger?.LogWarning("Autofill monthly called with null monthly parker");
            return Task.CompletedTask;
        }

        _logger?.LogInformation("Autofilling monthly parker with account number: {AccountNumber}", monthly.AccountNumber);
        _autofillingDataPublisher.PublishParkingBaseAutofilling(null, monthly, null, null, null);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// The reservation goes in the fifth slot. The log shows VendorReservationId, not
    /// ReservationId.
    /// </summary>
    private Task OnAutofillReservationCommandAsync(ParkingBaseReservation reservation)
    {
        if (reservation == null)
        {
            _logger?.LogWarning("Autofill reservation called with null reservation");
            return Task.CompletedTask;
        }

        _logger?.LogInformation("Autofilling reservation with ID: {ReservationId}", reservation.VendorReservationId);
        _autofillingDataPublisher.PublishParkingBaseAutofilling(null, null, null, null, reservation);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends ResetToNeutral with the parker's AccountId and Plate as given, and PermitId turned
    /// into text with ToString.
    /// </summary>
    private async Task ResetPassBackAsync(ParkingBaseMonthlyParker monthly)
    {
        if (monthly == null) return;

        var request = new ParkingBaseExecuteActionCommandParams
        {
            Command = ParkingBaseCommand.ResetToNeutral,
            Parameters = new Dictionary<string, string>
            {
                ["AccountId"] = monthly.AccountId,
                ["Plate"] = monthly.Plate,
                ["PermitId"] = monthly.PermitId.ToString()
            }
        };

        await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(request, "Reset Pass Back", true);
    }
}
