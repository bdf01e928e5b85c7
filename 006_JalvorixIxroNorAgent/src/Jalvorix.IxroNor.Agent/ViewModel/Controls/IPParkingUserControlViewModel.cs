/*
 * Drives the standalone IP-parking tab. It builds one revenue-control tab view model tagged
 * "ipparkingtab" and starts a background load. Loading publishes the parker-info, recent-history
 * and details refresh events with the shared settings, current lane and search text. Searching
 * publishes only the details event, and a lane change stores the new lane id in the shared
 * settings before reloading. Dispose releases the revenue-control tab.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.IPParking;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class IPParkingUserControlViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Included in every event args this class publishes and passed to the revenue-control tab,
        /// so "ipparkingtab" is recorded as the origin.
        /// </summary>
        private const string SourceName = "ipparkingtab";
        private readonly RevenueControlSettings _revenueControlSettings;
        /// <summary>
        /// Replaced by UpdateLane, possibly with null.
        /// </summary>
        private Lane _lane;
        private readonly IIPParkingCommandService _iPParkingCommandService;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly IWpfNotificationsService _wpfNotificationsService;
        private readonly IEventAggregator _eventAggregator;

        public IPParkingUserControlViewModel(RevenueControlSettings revenueControlSettings,
            Lot lot,
            Lane lane,
            ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
            IIPParkingCommandService iPParkingCommandService,
            IAutofillingDataPublisher autofillingDataPublisher,
            IWpfNotificationsService wpfNotificationsService,
            IEventAggregator eventAggregator)
        {
            _revenueControlSettings = revenueControlSettings;
            _lane = lane;
            _iPParkingCommandService = iPParkingCommandService;
            _autofillingDataPublisher = autofillingDataPublisher;
            _wpfNotificationsService = wpfNotificationsService;
            _eventAggregator = eventAggregator;

            // Receives the same settings instance whose LaneId UpdateLane later overwrites.
            _revenueControlTab = new IPParkingRevenueControlTabViewModel(
                    callCenterTimeOffsetProvider,
                    lot,
                    _lane,
                    _revenueControlSettings,
                    _iPParkingCommandService,
                    wpfNotificationsService,
                    _eventAggregator,
                    SourceName);
            // Started without awaiting so the constructor returns immediately; the publishing
            // itself happens on the UI dispatcher inside LoadDataAsync.
            Task.Run(async () => { await LoadDataAsync(); });
        }

        private IPParkingRevenueControlTabViewModel _revenueControlTab;
        /// <summary>
        /// A new command is built on each read; UpdateLane executes one to reload after a lane
        /// change.
        /// </summary>
        public ICommand RefreshCommand { get => new ErrorHandlingDelegateCommand<object>(async _ => { await LoadDataAsync(); }); }
        public IPParkingRevenueControlTabViewModel RevenueControlTab { get => _revenueControlTab; }

        public ICommand AutofillCommand
        {
            get => new ErrorHandlingDelegateCommand<object>(_ =>
            {
                // Publishes the revenue-control tab's current ParkerInfo for autofilling.
                _autofillingDataPublisher.PublishIPParkingAutofilling(RevenueControlTab.ParkerInfo);
            });
        }

        /// <summary>
        /// All three refresh events carry the same settings, lane and SearchText. An exception
        /// thrown while publishing is shown as an error notification rather than propagated.
        /// </summary>
        public async Task LoadDataAsync()
        {
            this.IsLoading = true;
            // Dispatched to the UI thread because the first call comes from a thread-pool task.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    _eventAggregator.GetEvent<RefreshIPParkingParkerInfoEvent>().Publish(new RefreshIPParkingDetailsEventArgs(
                        SourceName, _revenueControlSettings, _lane, this.SearchText));
                    _eventAggregator.GetEvent<RefreshIPParkingRecentHistoryEvent>().Publish(new RefreshIPParkingDetailsEventArgs(
                        SourceName, _revenueControlSettings, _lane, this.SearchText));
                    // Search sets IsLoading on its own before the finally below resets it.
                    Search(SearchText);
                }
                catch (Exception ex)
                {
                    this._wpfNotificationsService.Error("Loading ticket details failed: " + ex.Message);
                }
                finally
                {
                    this.IsLoading = false;
                }
            });

        }

        /// <summary>
        /// Acts only on Enter and takes the text from the RadWatermarkTextBox that raised the key
        /// event; SearchText is not updated, and another source control yields a null search.
        /// </summary>
        public ICommand SearchCommand
        {
            get => new ErrorHandlingDelegateCommand<KeyEventArgs>(async args =>
            {
                if (args.Key == Key.Enter)
                {
                    var txt = (args.Source as Telerik.Windows.Controls.RadWatermarkTextBox)?.Text;
                    Search(txt);
                }
            });
        }

        /// <summary>
        /// Publishes only the details refresh; an exception reaches the caller once IsLoading is
        /// reset.
        /// </summary>
        private void Search(string? searchText)
        {
            IsLoading = true;
            try
            {
                _eventAggregator.GetEvent<RefreshIPParkingDetailsEvent>().Publish(new RefreshIPParkingDetailsEventArgs(SourceName, _revenueControlSettings, _lane, searchText));
            }
            finally
            {
                IsLoading = false;
            }
        }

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

        private string? _searchText;

        public string? SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Only stored and announced for binding here; none of the events published in this class
        /// carry it.
        /// </summary>
        private bool _monthlySearchSelected;

        public bool MonthlySearchSelected
        {
            get => _monthlySearchSelected;
            set
            {
                _monthlySearchSelected = value;
                OnPropertyChanged(nameof(MonthlySearchSelected));
            }
        }

        /// <summary>
        /// A null lane stores LaneId 0 in the shared settings before the reload runs with the new
        /// lane.
        /// </summary>
        internal void UpdateLane(Lane? lane)
        {
            _lane = lane;
            _revenueControlSettings.LaneId = _lane?.Id ?? 0;
            RefreshCommand.Execute(null);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The revenue-control tab is disposed only when disposing is true, and only the first
        /// time; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    RevenueControlTab?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
