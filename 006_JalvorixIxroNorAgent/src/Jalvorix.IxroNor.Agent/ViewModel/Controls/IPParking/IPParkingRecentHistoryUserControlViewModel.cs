/*
 * Shows the recent movements and payments of one parking terminal. At construction the view model
 * subscribes to RefreshIPParkingRecentHistoryEvent. An event whose Source matches this instance's
 * source triggers a fetch through the command service on the WPF dispatcher. The results, with
 * timestamps shifted into the lot's time zone, replace the bound Events collection. Dispose
 * unsubscribes, so a discarded instance stops reacting to refreshes.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.IPParking
{
  public class IPParkingRecentHistoryUserControlViewModel : ViewModelBase, IDisposable
  {
    private readonly IIPParkingCommandService _ipParkingCommandService;
    private readonly IWpfNotificationsService _wpfNotificationsService;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Ties this instance to refresh events; events carrying any other source are ignored.
    /// </summary>
    private string _source;
    private ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
    private Lot _lot;
    /// <summary>
    /// Token returned by the subscription, kept so Dispose can unsubscribe with it.
    /// </summary>
    private SubscriptionToken _refreshParkerInfoEvent;
    bool disposedValue;

    private bool _isLoading;
    public bool IsLoading
    {
      get
      {
        return _isLoading;
      }
      set
      {
        _isLoading = value;
        OnPropertyChanged(nameof(IsLoading));
      }
    }

    private ObservableCollection<IPParkingHistoryEvent> _events = new();
    public ObservableCollection<IPParkingHistoryEvent> Events
    {
      get => _events;
      private set
      {
        _events = value;
        OnPropertyChanged(nameof(Events));
        // The empty flag is derived from the collection, so assigning a new collection also raises
        // it.
        OnPropertyChanged(nameof(IsEventsEmpty));
      }
    }
    public bool IsEventsEmpty => _events.Any() == false;

    public IPParkingRecentHistoryUserControlViewModel(IIPParkingCommandService ipParkingCommandService,
      IWpfNotificationsService wpfNotificationsService,
      IEventAggregator eventAggregator,
      string source,
      ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
      Lot lot)
    {
      _ipParkingCommandService = ipParkingCommandService;
      _wpfNotificationsService = wpfNotificationsService;
      _eventAggregator = eventAggregator;
      _source = source;
      _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
      _lot = lot;

      // The async lambda runs as an async void Action, so the try/catch inside LoadDataAsync is
      // where fetch errors are handled.
      _refreshParkerInfoEvent = _eventAggregator.GetEvent<RefreshIPParkingRecentHistoryEvent>().Subscribe(async (args) =>
      {
        await LoadDataAsync(args);
      });
    }

    private async Task LoadDataAsync(RefreshIPParkingDetailsEventArgs args)
    {
      // The comparison ignores case, so "Entry" and "entry" count as the same source.
      if (!args.Source.Equals(_source, StringComparison.InvariantCultureIgnoreCase))
      {
        return;
      }

      IsLoading = true;
      // Fetch and update run on the UI dispatcher because UpdateEvents replaces a bound
      // collection. A failure becomes an error notification, and IsLoading is reset in finally
      // either way.
      await Application.Current.Dispatcher.InvokeAsync(async () =>
      {
        try
        {
          TerminalMovementsDto movements = await _ipParkingCommandService.GetLastMovementsForTerminalAsync(args.RevenueControlSettings, args.Lane);
          UpdateEvents(movements);
        }
        catch (Exception ex)
        {
          _wpfNotificationsService.Error($"Loading recent terminal history failed: {ex.Message}");
        }
        finally
        {
          IsLoading = false;
        }
      });
    }

    internal void UpdateEvents(TerminalMovementsDto terminalMovements)
    {
      if (terminalMovements == null || terminalMovements.MovementsAndPayments == null)
      {
        // Clear changes the existing collection without going through the setter, so the empty
        // flag is raised by hand.
        Events.Clear();
        OnPropertyChanged(nameof(IsEventsEmpty));
        return;
      }

      List<IPParkingHistoryEvent> events = [];

      events.AddRange(terminalMovements.MovementsAndPayments.Select(data => new IPParkingHistoryEvent()
      {
        HostAddress = data.HostAddress,
        Event = data.Event,
        Timestamp = AdjustToLocationTimeZone(data.Timestamp)

      }));

      // A new collection is assigned instead of refilling the old one, so the setter notifies both
      // Events and IsEventsEmpty.
      Events = new ObservableCollection<IPParkingHistoryEvent>(events);
    }

    /// <summary>
    /// Shifts a timestamp by the whole-hour offset the provider returns for the lot's time zone at
    /// that instant; null passes through unchanged. For example, an offset of -2 turns 14:00 into
    /// 12:00.
    /// </summary>
    private DateTime? AdjustToLocationTimeZone(DateTime? dateTime)
    {
      if (dateTime == null)
      {
        return dateTime;
      }

      int timeOffset = dateTime != null
          ? _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, (DateTimeOffset)dateTime)
          : 0;
      return dateTime.Value.AddHours(timeOffset);
    }

    /// <summary>
    /// Standard dispose pattern; disposedValue makes repeat calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          if (_refreshParkerInfoEvent != null)
          {
            _eventAggregator.GetEvent<RefreshIPParkingRecentHistoryEvent>().Unsubscribe(_refreshParkerInfoEvent);
            _refreshParkerInfoEvent.Dispose();
          }
        }

        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Row shown in the history list. UpdateEvents fills only HostAddress, Event and Timestamp, so
    /// the terminal and facility fields stay null.
    /// </summary>
    public class IPParkingHistoryEvent
    {
      public string HostAddress { get; set; }
      public DateTime? Timestamp { get; set; }
      public string Event { get; set; }
      public string TerminalName { get; set; }
      public string FacilityName { get; set; }
      public string FacilityCode { get; set; }
    }
  }
}
