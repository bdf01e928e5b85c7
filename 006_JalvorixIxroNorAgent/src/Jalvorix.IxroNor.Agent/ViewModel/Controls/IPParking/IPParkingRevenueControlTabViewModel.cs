/*
 * Backs one IP Parking revenue-control tab. It listens for two refresh events on the Prism event
 * aggregator, ignores those whose source does not match its own, and loads either parker info or
 * transient details with terminal history through the IP Parking command service. The loaded data
 * is mapped into bindable sub-view-models, and timestamps are shifted into the lot's time zone
 * using the call-center offset provider. The terminal commands show a confirmation or input dialog
 * before calling the service, and they report the outcome through the notification service.
 * Dispose unsubscribes both events and disposes the recent-history view model, which is created
 * here with the same service, source and lot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Events;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.IPParking
{
    public class IPParkingRevenueControlTabViewModel : ViewModelBase, IDisposable
    {
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        private readonly IIPParkingCommandService _ipParkingCommandService;
        private readonly RevenueControlSettings _revenueControlSettings;
        private readonly IWpfNotificationsService _wpfNotificationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly Lot _lot;
        private readonly Lane _lane;
        /// <summary>
        /// This is compared case-insensitively with each refresh event's Source, so tabs that share
        /// one aggregator react only to the events addressed to them.
        /// </summary>
        private string _source;
        private bool disposedValue;
        /// <summary>
        /// The subscription tokens are kept so Dispose can unsubscribe. Without them, the
        /// aggregator would keep calling into a closed tab.
        /// </summary>
        private SubscriptionToken _refreshParkerInfoEvent;
        private SubscriptionToken _refreshParkerDetailsEvent;
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        private IPParkingParkerInfo _parkerInfo;
        public IPParkingParkerInfo ParkerInfo
        {
            get => _parkerInfo;
            set
            {
                _parkerInfo = value;
                OnPropertyChanged(nameof(ParkerInfo));
            }
        }

        private IPParkingParkerInfoViewModel _parker;
        public IPParkingParkerInfoViewModel ParkerModel
        {
            get => _parker;
            set
            {
                _parker = value;
                OnPropertyChanged(nameof(ParkerModel));
            }
        }
        /// <summary>
        /// The view only gets a new instance if the private setter is used. InitilaizeEvents clears
        /// and refills this same instance, so bindings keep the reference they already hold.
        /// </summary>
        private ObservableCollection<IPParkingTerminalEvent> _events = new ObservableCollection<IPParkingTerminalEvent>();

        public ObservableCollection<IPParkingTerminalEvent> Events
        {
            get => _events;
            private set
            {
                _events = value;
                OnPropertyChanged(nameof(Events));
            }
        }

        private TransientDetailsVM _transientDetails = new TransientDetailsVM();
        private IPParkingRecentHistoryUserControlViewModel _recentHistoryViewModel;

        public TransientDetailsVM TransientDetails
        {
            get => _transientDetails;
            set
            {
                _transientDetails = value;
                OnPropertyChanged(nameof(TransientDetails));
            }
        }

        public IPParkingRecentHistoryUserControlViewModel RecentHistoryViewModel
        {
            get => _recentHistoryViewModel;
        }

        /// <summary>
        /// Both refresh subscriptions are made at the end, after every field they read (source,
        /// service, notifications) has been assigned.
        /// </summary>
        public IPParkingRevenueControlTabViewModel(ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, Lot lot, Lane lane, RevenueControlSettings revenueControlSettings,
            IIPParkingCommandService ipParkingCommandService, IWpfNotificationsService wpfNotificationsService, IEventAggregator eventAggregator, string source)
        {
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _lot = lot;
            _ipParkingCommandService = ipParkingCommandService;
            _lane = lane;
            _revenueControlSettings = revenueControlSettings;
            _wpfNotificationsService = wpfNotificationsService;
            _eventAggregator = eventAggregator;
            _source = source;
            _recentHistoryViewModel = new IPParkingRecentHistoryUserControlViewModel(_ipParkingCommandService, wpfNotificationsService, _eventAggregator, source
                , callCenterTimeOffsetProvider, lot);

            // The handlers are async lambdas, so the publisher does not wait for a load to finish.
            // Each load catches its own failures.
            _refreshParkerInfoEvent = _eventAggregator.GetEvent<RefreshIPParkingParkerInfoEvent>().Subscribe(async args => await LoadDataAsync(args));
            _refreshParkerDetailsEvent = _eventAggregator.GetEvent<RefreshIPParkingDetailsEvent>().Subscribe(async args => await RefreshDetailsAsync(args));
        }

        /// <summary>
        /// Returns early for another tab's source. Otherwise it raises IsLoading, fetches parker
        /// info for the lot settings and lane carried in the event args, and maps the result
        /// through InitializeViewModel. Any failure becomes an error notification, and IsLoading is
        /// cleared in finally whatever the outcome.
        /// </summary>
        private async Task LoadDataAsync(RefreshIPParkingDetailsEventArgs args)
        {
            if (!args.Source.Equals(_source, StringComparison.InvariantCultureIgnoreCase))
                return;

            IsLoading = true;

            // With an async lambda, the awaited dispatcher operation completes when the lambda
            // hands back its task, not when the load ends. For that reason IsLoading is reset
            // inside the lambda and not after this await.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var parkerInfo = await _ipParkingCommandService.LoadParkerInfoAsync(args.RevenueControlSettings, args.Lane);
                    InitializeViewModel(parkerInfo);
                }
                catch (Exception ex)
                {
                    _wpfNotificationsService.Error($"Loading parker info details failed: {ex.Message}");
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        /// <summary>
        /// Uses the same source filter and IsLoading handling as LoadDataAsync, but loads transient
        /// details and event history for the search text instead.
        /// </summary>
        private async Task RefreshDetailsAsync(RefreshIPParkingDetailsEventArgs args)
        {
            if (!args.Source.Equals(_source, StringComparison.InvariantCultureIgnoreCase))
                return;
            IsLoading = true;

            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    // An empty or null search skips the service call and passes a freshly
                    // constructed DTO. A non-empty search queries the service with the event's
                    // settings and lane.
                    var details = string.IsNullOrEmpty(args.SearchText) ? new DetailsWithHistoryDto()
                        : await _ipParkingCommandService.LoadDetailsWithHistoryAsync(args.RevenueControlSettings, args.Lane, args.SearchText);
                    InitilaizeEvents(details);
                }
                catch
                {
                    InitilaizeEvents(null);
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        /// <summary>
        /// Each read of the property builds a new command, and the string parameter is not used.
        /// The service is only called if the confirmation dialog returns true. An exception from
        /// the service shows its message as an error notification.
        /// </summary>
        public ICommand ActivateTerminalCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<string>(async (t) =>
                {
                    try
                    {
                        if (ConfirmCommand("Confirm Activate Terminal command."))
                        {
                            await _ipParkingCommandService.ExecuteCommandAsync(_revenueControlSettings, _lane, IPParkingCommand.ActivateTerminal);
                            _wpfNotificationsService.Success("Activated Terminal command executed successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _wpfNotificationsService.Error(ex.Message);
                    }
                });
            }
        }
        /// <summary>
        /// Follows the same confirm, execute and notify sequence as ActivateTerminalCommand, but
        /// sends DeactivateTerminal.
        /// </summary>
        public ICommand DeactivateTerminalCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<string>(async (t) =>
                {
                    try
                    {
                        if (ConfirmCommand("Confirm Deactivate Terminal command."))
                        {
                            await _ipParkingCommandService.ExecuteCommandAsync(_revenueControlSettings, _lane, IPParkingCommand.DeactivateTerminal);
                            _wpfNotificationsService.Success("Deactivate Terminal command executed successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _wpfNotificationsService.Error(ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// The dialog collects a start time instead of a yes/no confirmation. Cancelling, or
        /// closing the dialog with a null result, sends nothing.
        /// </summary>
        public ICommand LostTicketCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<string>(async (t) =>
                {
                    try
                    {
                        var vm = new IPParkingSetLostTicketDialogViewModel();
                        var view = new IPParkingSetLostTicketDialog(vm);
                        if (view.ShowDialog().GetValueOrDefault())
                        {
                            // The sent time is StartDateTime.ToUniversalTime() plus (local offset
                            // − lot offset) hours. For example, with a local offset of 2, a lot
                            // offset of -5 and an entry of 10:00 that ToUniversalTime treats as
                            // local, the result is 08:00 UTC plus 7 hours, which is 15:00.
                            var tzOffset = TimeZoneInfo.Local.GetUtcOffset(vm.StartDateTime).TotalHours;
                            var lotTzOffset = _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, vm.StartDateTime);
                            await _ipParkingCommandService.LostTicketCommandAsync(_revenueControlSettings, _lane, vm.StartDateTime.ToUniversalTime().AddHours(tzOffset - lotTzOffset));
                            _wpfNotificationsService.Success("Lost Ticket command executed successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _wpfNotificationsService.Error(ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Sends AssistedPassage after the same kind of confirmation the other terminal commands
        /// use.
        /// </summary>
        public ICommand VendGateCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<string>(async (t) =>
                {
                    try
                    {
                        if (ConfirmCommand("Confirm Assisted Passage command."))
                        {
                            await _ipParkingCommandService.ExecuteCommandAsync(_revenueControlSettings, _lane, IPParkingCommand.AssistedPassage);
                            _wpfNotificationsService.Success("Assisted Passage command executed successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _wpfNotificationsService.Error(ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// A null input becomes an empty IPParkingParkerInfo, so the mapping never dereferences a
        /// null top-level object. License plate and card are reached with null-conditionals. An
        /// Identification of 0 or less counts as no parker, so both IdentificationID and Present
        /// are null. On the card, Medium 0 maps to "Barcode" and any other value to "Mifare".
        /// Status 0 maps to "New" and any other value to "In use". When there is no card, these
        /// text fields are empty strings.
        /// </summary>
        public void InitializeViewModel(IPParkingParkerInfo parkerInfo)
        {
            ParkerInfo = parkerInfo ?? new IPParkingParkerInfo();
            ParkerModel = new IPParkingParkerInfoViewModel
            {
                ParkerInfo = new ParkerInfoVM
                {
                    IdentificationID = ParkerInfo.Identification > 0 ? (long?)ParkerInfo.Identification : null,
                    Name = ParkerInfo.Name,
                    Present = ParkerInfo.Identification > 0 ? (ParkerInfo.IsPresent ? "Yes" : "No") : null,
                    ValidFrom = AdjustToLocationTimeZone(ParkerInfo.StartValidity),
                    ValidTo = AdjustToLocationTimeZone(ParkerInfo.EndValidity),
                    Status = ParkerInfo.Status
                },
                LicensePlate = new LicensePlateVM
                {
                    Country = ParkerInfo.LicensePlate?.Country,
                    Number = ParkerInfo.LicensePlate?.Number,
                    Status = GetLicensePlateStatuseDisplayName(ParkerInfo.LicensePlate?.Status),
                    ValidFrom = AdjustToLocationTimeZone(ParkerInfo.LicensePlate?.StartValidity),
                    ValidTo = AdjustToLocationTimeZone(ParkerInfo.LicensePlate?.EndValidity)
                },
                Card = new CardVM
                {
                    ExternalID = ParkerInfo.Card?.ExternalNumber,
                    InternalID = ParkerInfo.Card?.InternalNumber,
                    ValidFrom = ParkerInfo.Card?.StartValidity,
                    ValidTo = ParkerInfo.Card?.EndValidity,
                    Medium = ParkerInfo.Card != null ? (ParkerInfo.Card.Medium == 0 ? "Barcode" : "Mifare") : string.Empty,
                    Status = ParkerInfo.Card != null ? (ParkerInfo.Card.Status == 0 ? "New" : "In use") : string.Empty,
                    Publisher = ParkerInfo.Card?.Publisher,
                    RegistrationCode = ParkerInfo.Card?.RegistrationCode,
                    Encrypted = ParkerInfo.Card != null ? (ParkerInfo.Card.IsInternalNumberEncrypted ? "Yes" : "No") : string.Empty,
                },
                EntryInfo = new EntryInfoVM
                {
                    Time = AdjustToLocationTimeZone(ParkerInfo.EntryTime),
                    Terminal = ParkerInfo.EntryTerminal,
                    Facility = ParkerInfo.Facility
                },
                Amount = new AmountVM
                {
                    AmountDue = ParkerInfo.AmountDue,
                }
            };
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher because it touches the bound collection. Events
        /// is cleared first, so a null result leaves an empty grid and blank transient details.
        /// TicketNumber falls back to CardNumber when ExternalCardNumber is null. An event whose
        /// Category is Details is shown as "Transient"; every other category is shown by its enum
        /// name.
        /// </summary>
        public void InitilaizeEvents(DetailsWithHistoryDto details)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Events.Clear();
                if (details == null)
                {
                    TransientDetails = new TransientDetailsVM();
                    return;
                }

                TransientDetails = new TransientDetailsVM
                {
                    AmountDue = details.Details?.AmountDue,
                    AmountPaid = details.Details?.AmountPaid,
                    CardNumber = details.Details?.CardNumber,
                    Duration = FormatDuration(details.Details?.Duration),
                    EntryTime = AdjustToLocationTimeZone(details.Details?.EntryTime),
                    ExitTime = AdjustToLocationTimeZone(details.Details?.ExitTime),
                    TicketNumber = details.Details?.ExternalCardNumber ?? details.Details?.CardNumber,
                    InternalID = details.Details?.InternalCardNumber,
                    Facility = details.Details?.Facility,
                    LicensePlate = details.Details?.LicensePlate,
                    Presence = details.Details?.Presence,
                    Status = details.Details?.Status,
                    Subscription = details.Details?.Subscription,
                    SubscriptionModel = details.Details?.SubscriptionModel
                };

                var terminalEvents = details.Events.Select(e => new IPParkingTerminalEvent
                {
                    Event = e.Event,
                    HostAddress = e.HostAddress,
                    Timestamp = AdjustToLocationTimeZone(e.Timestamp),
                    Source = e.Category == EventCategory.Details ? "Transient" : e.Category.ToString()
                });

                Events.AddRange(terminalEvents);
            });
        }

        /// <summary>
        /// Null and DateTime.MinValue are returned unchanged. Other values get the offset that the
        /// provider reports for the lot's time zone at that instant. For example, with an offset of
        /// -5, 14:00 becomes 09:00. If the conversion or the provider throws, the input is returned
        /// unshifted.
        /// </summary>
        private DateTime? AdjustToLocationTimeZone(DateTime? dateTime)
        {
            if (dateTime == null || dateTime == DateTime.MinValue)
                return dateTime;

            try
            {
                var offset = dateTime == null ? 0 : _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, (DateTimeOffset)dateTime);
                return dateTime.Value.AddHours(offset);
            }
            catch
            {
                return dateTime;
            }
        }

        /// <summary>
        /// The value is read as minutes. The day part appears only when there is at least one day,
        /// and the hour part only when there is at least one hour. For example, 1500 gives "1 days
        /// 1 hours 0 min", 90 gives "1 hours 30 min" and 45 gives "45 min". Null gives null.
        /// </summary>
        private string FormatDuration(long? duration)
        {
            if (duration == null)
                return null;

            var ts = TimeSpan.FromMinutes(duration.Value);
            if (ts.Days > 0)
                return $"{ts:%d} days {ts:%h} hours {ts:%m} min";
            else if (ts.Hours > 0)
                return $"{ts:%h} hours {ts:%m} min";
            else
                return $"{ts:%m} min";
        }
        /// <summary>
        /// Maps codes 0 to 5 to display text. Null gives an empty string, and any other code gives
        /// "N/A".
        /// </summary>
        private string GetLicensePlateStatuseDisplayName(int? status)
        {
            if (status == null)
                return string.Empty;

            if (status.HasValue)
            {
                switch (status)
                {
                    case 0:
                        return "New";
                    case 1:
                        return "In use";
                    case 2:
                        return "Out of order";
                    case 3:
                        return "Stolen";
                    case 4:
                        return "Invalid";
                    case 5:
                        return "Cleaned up";
                }
            }

            return "N/A";
        }

        /// <summary>
        /// Shows a modal dialog. Only an explicit true result counts as confirmation; false or null
        /// means no.
        /// </summary>
        private bool ConfirmCommand(string infoMessage)
        {
            var confirmDlg = new IPParkingConfirmDialog(new IPParkingConfirmDialogViewModel(infoMessage));
            return confirmDlg.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// disposedValue makes repeat calls do nothing. Each token is unsubscribed from its event
        /// and then disposed. The recent-history view model is disposed here because this class
        /// created it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_refreshParkerInfoEvent != null)
                    {
                        _eventAggregator.GetEvent<RefreshIPParkingParkerInfoEvent>().Unsubscribe(_refreshParkerInfoEvent);
                        _refreshParkerInfoEvent.Dispose();
                    }
                    if (_refreshParkerDetailsEvent != null)
                    {
                        _eventAggregator.GetEvent<RefreshIPParkingDetailsEvent>().Unsubscribe(_refreshParkerDetailsEvent);
                        _refreshParkerDetailsEvent.Dispose();
                    }
                    RecentHistoryViewModel?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// One row of the Events grid. Source holds "Transient" for detail events and the category
        /// name for all others.
        /// </summary>
        public class IPParkingTerminalEvent
        {
            public string HostAddress { get; set; }
            public DateTime? Timestamp { get; set; }
            public string Event { get; set; }

            public string Source { get; set; }
        }
    }
}
