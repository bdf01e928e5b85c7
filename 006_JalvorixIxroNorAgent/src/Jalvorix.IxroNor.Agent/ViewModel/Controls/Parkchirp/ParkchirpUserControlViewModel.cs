/*
 * Lists ParkChirp transactions for a lot's ParkChirp location within a date range, and lets the
 * user hand one transaction to the autofilling publisher. The range comes either from a preset
 * FilterTimeFrame, which its GetTimeRange turns into From and To, or from editing the dates
 * directly, which marks the preset Custom. Every path goes through Load, which checks the interval
 * and then calls LoadTransactions. LoadTransactions calls the client and turns service error codes
 * into notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Parkchirp
{
    public class ParkchirpUserControlViewModel : ViewModelBase
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IParkchirpClient _parkchirpClient;
        private readonly IWpfNotificationsService _wpfNotifications;
        private readonly Lot _lot;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private IEnumerable<ParkchirpTransaction> _transactions = new List<ParkchirpTransaction>();
        private bool _isLoading;
        private bool _isFilterChanging;
        private FilterTimeFrame _selectedTimeFrame = FilterTimeFrame.Today;
        private DateTime _from;
        private DateTime _to;

        public ParkchirpUserControlViewModel(
            ITimeProvider timeProvider,
            IParkchirpClient parkchirpClient,
            IWpfNotificationsService wpfNotifications,
            Lot lot,
            IAutofillingDataPublisher autofillingDataPublisher)
        {
            _timeProvider = timeProvider;
            _parkchirpClient = parkchirpClient;
            _wpfNotifications = wpfNotifications;
            _lot = lot;

            AvailableTimeFrames = new List<FilterTimeFrame>
            {
                FilterTimeFrame.Custom,
                FilterTimeFrame.Today,
                FilterTimeFrame.Last24Hours,
                FilterTimeFrame.Last5Days,
                FilterTimeFrame.Last7Days,
                FilterTimeFrame.Last2Weeks
            }.ToList(); ;

            // The lot's default is matched against each preset's Type; an empty setting or an
            // unmatched name falls back to Today. Assigning through the setter computes the range
            // and starts the first load.
            var defaultTimeFrame = !string.IsNullOrEmpty(lot.ParkchirpDefaultTimeFrame)
                ? AvailableTimeFrames.FirstOrDefault(x => x.Type == lot.ParkchirpDefaultTimeFrame)
                : null;
            SelectedTimeFrame = defaultTimeFrame ?? FilterTimeFrame.Today;
            _autofillingDataPublisher = autofillingDataPublisher;
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public IEnumerable<ParkchirpTransaction> Transactions {
            get => _transactions;
            private set
            {
                _transactions = value;
                OnPropertyChanged(nameof(Transactions));
                OnPropertyChanged(nameof(IsTransactionsEmpty));
            }
        }

        /// <summary>
        /// Transactions starts as an empty list, and LoadTransactions replaces null Data with an
        /// empty array, so Any always has a sequence to check.
        /// </summary>
        public bool IsTransactionsEmpty => !Transactions.Any();

        public DateTime From
        {
            get => _from;
            set
            {
                _from = value;
                OnPropertyChanged(nameof(From));

                if (_isFilterChanging) return;
                // Writes the backing field instead of going through the SelectedTimeFrame setter.
                // This way UpdateTimeRange does not overwrite the edited date, and only this one
                // Load runs. The notification keeps the preset selector showing Custom.
                _selectedTimeFrame = FilterTimeFrame.Custom;
                OnPropertyChanged(nameof(SelectedTimeFrame));
                Load();
            }
        }

        public DateTime To
        {
            get => _to;
            set
            {
                _to = value;
                OnPropertyChanged(nameof(To));

                if (_isFilterChanging) return;
                _selectedTimeFrame = FilterTimeFrame.Custom;
                OnPropertyChanged(nameof(SelectedTimeFrame));
                Load();
            }
        }

        public List<FilterTimeFrame> AvailableTimeFrames { get; private set; }

        public FilterTimeFrame SelectedTimeFrame
        {
            get => _selectedTimeFrame;
            set
            {
                _selectedTimeFrame = value;
                OnPropertyChanged(nameof(SelectedTimeFrame));

                if (_isFilterChanging) return;
                UpdateTimeRange();
                Load();
            }
        }

        public ICommand AutofillCommand => new ErrorHandlingDelegateCommand<ParkchirpTransaction>(
            transaction =>
            {
                _autofillingDataPublisher.PublishParkChirpAutofilling(transaction);
            });
        
        /// <summary>
        /// The command parameter is ignored; a refresh reloads using the current From and To.
        /// </summary>
        public ICommand RefreshCommand => new ErrorHandlingDelegateCommand<object>(async page =>
        {
            await Load();
        });

        private async Task Load()
        {
            // An inverted interval sets the error state and returns before IsLoading is raised, so
            // no request is made.
            if (From > To)
            {
                IsError = true;
                ErrorMessage = "Incorrect interval";
                return;
            }

            IsError = false;
            ErrorMessage = "";

            IsLoading = true;
            await LoadTransactions();
            IsLoading = false;
        }

        private async Task LoadTransactions()
        {
            // Without a ParkChirp location ID, nothing is requested and the current list stays as
            // it is.
            if (string.IsNullOrEmpty(_lot.ParkchirpLocationId)) return;

            var response = await _parkchirpClient.GetParkchirpTransactionsAsync(_lot.ParkchirpLocationId, From, To);
            // A failed response is reported with a warning for each known range-limit code and
            // with a generic error for any other code. The list is still replaced below.
            if (!response.Success)
            {
                if (response.AppErrorCode == "ParkChirpTransactionsResponseWindowExceeded1Month")
                {
                    _wpfNotifications.Warning("The selected period cannot be longer than one month.");
                }
                else if (response.AppErrorCode == "ParkChirpTransactionsResponseStartTimeMore3Month")
                {
                    _wpfNotifications.Warning("Start time must be no more than 3 months in the future and no less than a year in the past.");
                }
                else if (response.AppErrorCode == "ParkChirpTransactionsResponseEndTimeMore3Month")
                {
                    _wpfNotifications.Warning("End time must be no more than 3 months in the future and no less than a year in the past.");
                }
                else
                {
                    _wpfNotifications.Error("Error loading ParkChirp transactions");
                }
            }

            // Null Data is replaced by an empty array, so the list is cleared rather than set to
            // null.
            Transactions = response.Data ?? new ParkchirpTransaction[0];
        }

        private void UpdateTimeRange()
        {
            var timeRange = SelectedTimeFrame.GetTimeRange(_timeProvider.Now.LocalDateTime);
            // When GetTimeRange returns no value for the selected frame, the current dates stay in
            // place and the caller only reloads.
            if (!timeRange.HasValue) return;

            // The flag stops the From and To setters from switching to Custom and each starting
            // its own load; the caller then loads once. The tuple assignment sets From before To.
            _isFilterChanging = true;
            (From, To) = timeRange.Value;
            _isFilterChanging = false;
        }
    }
}
