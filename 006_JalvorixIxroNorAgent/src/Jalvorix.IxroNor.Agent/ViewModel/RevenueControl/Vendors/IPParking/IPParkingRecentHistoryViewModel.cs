/*
 * Holds state for the IP Parking recent history screen: runs a search for the lane, turns the
 * returned events into rows tagged by search category, and shows one category at a time.
 * ApplyCommand passes SearchText to LoadRecentHistoryAsync and hands the result to UpdateEvents.
 * UpdateEvents replaces _allEvents, selects the first non-empty category in the order license
 * plate, ticket number, internal number, and rebuilds Events through RefreshEventsGrid.
 * ChangeViewTypeCommand switches category by name and rebuilds the grid the same way.
 * IsErrorVisible combines _allEvents with _searchCompleted, which is reset when a search starts
 * and set again in a finally block.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking
{
    internal class IPParkingRecentHistoryViewModel : BaseActionViewModel
    {
        private readonly IIPParkingCommandService _ipParkingCommandService;
        private readonly Lane _lane;
        /// <summary>
        /// False while a search is running, so the error message stays hidden until a result or
        /// failure arrives.
        /// </summary>
        private bool _searchCompleted;
        /// <summary>
        /// The full, unfiltered result of the last search; Events holds only the rows of the
        /// selected category.
        /// </summary>
        private List<IPParkingHistoryEvent> _allEvents = [];
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private ObservableCollection<IPParkingHistoryEvent> _events = [];
        private string _searchText;

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        private bool _ticketNumberSelected;

        public ObservableCollection<IPParkingHistoryEvent> Events
        {
            get => _events;
            private set
            {
                _events = value;
                OnPropertyChanged(nameof(Events));
                // The two derived flags have no setters, so they are re-announced here whenever
                // the grid is rebuilt.
                OnPropertyChanged(nameof(IsEventsEmpty));
                OnPropertyChanged(nameof(IsErrorVisible));
            }
        }

        /// <summary>
        /// Reads _allEvents, not Events, so a category filtered down to zero rows still counts as
        /// non-empty: with two license-plate events and ticket number selected, Events is empty but
        /// this is false.
        /// </summary>
        public bool IsEventsEmpty => !_allEvents.Any();
        public bool IsErrorVisible => !_allEvents.Any() && _searchCompleted;

        public IPParkingRecentHistoryViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            Lane lane,
            ILogger logger,
            IIPParkingCommandService ipParkingCommandService)
            : base(revenueControlClient,
                revenueControlSettings,
                wpfNotifications,
                logger)
        {
            _lane = lane;
            _ipParkingCommandService = ipParkingCommandService;
            _analyticsTracker = analyticsTracker;
        }


        /// <summary>
        /// Any string other than the three names sets all flags false, which leaves the grid empty.
        /// </summary>
        public ICommand ChangeViewTypeCommand => new ErrorHandlingDelegateCommand<string>((viewType) =>
        {
            LicensePlateSelected = viewType == "LicensePlate";
            TicketNumberSelected = viewType == "TicketNumber";
            InternalNumberSelected = viewType == "InternalNumber";
            RefreshEventsGrid();
        });

        public bool TicketNumberSelected
        {
            get => _ticketNumberSelected;
            set
            {
                _ticketNumberSelected = value;
                OnPropertyChanged(nameof(TicketNumberSelected));
            }
        }

        /// <summary>
        /// Defaults to true, so the license plate category is selected before any search runs.
        /// </summary>
        private bool _licensePlateSelected = true;

        public bool LicensePlateSelected
        {
            get => _licensePlateSelected;
            set
            {
                _licensePlateSelected = value;
                OnPropertyChanged(nameof(LicensePlateSelected));
            }
        }

        private bool _internalNumberSelected = false;

        public bool InternalNumberSelected
        {
            get => _internalNumberSelected;
            set
            {
                _internalNumberSelected = value;
                OnPropertyChanged(nameof(InternalNumberSelected));
            }
        }

        /// <summary>
        /// Only Enter triggers a search, through ApplyCommand; every other key is ignored.
        /// </summary>
        public ICommand SearchCommand => new ErrorHandlingDelegateCommand<KeyEventArgs>(async args =>
        {
            if (args.Key == Key.Enter)
            {
                ApplyCommand?.Execute(null);
            }
        });

        internal void UpdateEvents(List<TransientDetailEventDto> historyEvents)
        {
            // A null result clears all rows but leaves the category flags as they were.
            if (historyEvents == null)
            {
                Events.Clear();
                _allEvents = [];
                RefreshEventsGrid();
                return;
            }

            var events = new List<IPParkingHistoryEvent>();
            events.AddRange(
            historyEvents.Select(data => new IPParkingHistoryEvent
            {
                HostAddress = data.HostAddress,
                Event = data.Event,
                Timestamp = data.Timestamp,
                Type = data.Category.ToString(),
                Category = data.SearchType == SearchType.ByLicensePlate
                    ? ViewCategory.LicensePlate
                    : data.SearchType == SearchType.ByExternalNumber
                        ? ViewCategory.TicketNumber
                        : ViewCategory.InternalNumber
            })
            );
            _allEvents = events;
            // Selects at most one category, the first with rows; for example, events tagged only
            // TicketNumber and InternalNumber select TicketNumber alone, and an empty list leaves
            // all three flags false.
            LicensePlateSelected = _allEvents.Any(e => e.Category == ViewCategory.LicensePlate);
            TicketNumberSelected = !LicensePlateSelected && _allEvents.Any(e => e.Category == ViewCategory.TicketNumber);
            InternalNumberSelected = !LicensePlateSelected && !TicketNumberSelected && _allEvents.Any(e => e.Category == ViewCategory.InternalNumber);
            RefreshEventsGrid();
        }

        private void RefreshEventsGrid()
        {
            // Keeps only events whose category flag is on; after UpdateEvents or
            // ChangeViewTypeCommand, at most one flag is set.
            Events = new ObservableCollection<IPParkingHistoryEvent>(_allEvents.Where(ev =>
                ((LicensePlateSelected && ev.Category == ViewCategory.LicensePlate) ||
                (TicketNumberSelected && ev.Category == ViewCategory.TicketNumber) ||
                (InternalNumberSelected && ev.Category == ViewCategory.InternalNumber))));
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            return null;
        }

        /// <summary>
        /// One row in the history grid; Type carries the DTO's category as text, while Category is
        /// the view category used for filtering.
        /// </summary>
        public class IPParkingHistoryEvent
        {
            public string HostAddress { get; set; }
            public DateTime? Timestamp { get; set; }
            public string Event { get; set; }
            public ViewCategory Category { get; set; }
            public string Type { get; set; }
        }

        public enum ViewCategory
        {
            LicensePlate,
            TicketNumber,
            InternalNumber,
        }

        public override string CommandDisplayName => "Recent History";

        /// <summary>
        /// The search runs through the base ApplyCommandWithLoading helper, labelled with
        /// CommandDisplayName.
        /// </summary>
        public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
        {
            _searchCompleted = false;
            OnPropertyChanged(nameof(IsErrorVisible));
            try
            {
                var result = await _ipParkingCommandService.LoadRecentHistoryAsync(_revenueControlSettings, _lane, SearchText);
                UpdateEvents(result);
            }
            finally
            {
                // Marked complete even when loading throws, so IsErrorVisible can turn true if
                // _allEvents holds nothing.
                _searchCompleted = true;
                OnPropertyChanged(nameof(IsErrorVisible));
            }

            // Reached only after a successful load, because an exception leaves the method once
            // the finally block has run.
            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionRecentHistory, new { SearchText });
        }, CommandDisplayName);
    }
}
