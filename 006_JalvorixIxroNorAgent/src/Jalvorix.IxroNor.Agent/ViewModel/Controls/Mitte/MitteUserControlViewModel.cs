/*
 * Loads planned uses and sessions for the lot's Mitte location within a From/To window and exposes
 * them for binding. The window comes either from a preset time frame, which computes From and To
 * from the current local time, or from manual edits of From and To, which switch the selection to
 * Custom. Any of these changes starts a load. Planned uses are fetched before sessions because
 * each session view model receives the planned-use list. Nothing is fetched when the lot has no
 * Mitte location id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Mitte
{
  public class MitteUserControlViewModel : ViewModelBase
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly ITimeProvider _timeProvider;
    private readonly IMitteClient _mitteClient;
    private readonly IWpfNotificationsService _wpfNotifications;
    private readonly Lot _lot;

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

    public IEnumerable<MittePlannedUse> PlannedUses
    {
      get => _plannedUses;
      private set
      {
        _plannedUses = value;
        OnPropertyChanged(nameof(PlannedUses));
        OnPropertyChanged(nameof(IsPlannedUsesEmpty));
      }
    }
    private IEnumerable<MittePlannedUse> _plannedUses = new List<MittePlannedUse>();
    public bool IsPlannedUsesEmpty => _plannedUses.Any() == false;

    public IEnumerable<MitteSessionViewModel> Sessions
    {
      get => _sessions;
      private set
      {
        _sessions = value;
        OnPropertyChanged(nameof(Sessions));
        OnPropertyChanged(nameof(IsSessionsEmpty));
      }
    }
    private IEnumerable<MitteSessionViewModel> _sessions = new List<MitteSessionViewModel>();
    public bool IsSessionsEmpty => _sessions.Any() == false;

    /// <summary>
    /// Set while UpdateTimeRange writes From and To, so those writes neither switch the frame to
    /// Custom nor start loads of their own.
    /// </summary>
    private bool _isFilterChanging = false;
    private DateTime _from;
    public DateTime From
    {
      get => _from;
      set
      {
        _from = value;
        OnPropertyChanged(nameof(From));
        if (!_isFilterChanging)
        {
          // Assigning the frame also runs its setter, which recomputes the range and starts a load
          // before this setter calls Load itself.
          SelectedTimeFrame = FilterTimeFrame.Custom;
          _ = Load();
        }
      }
    }
    private DateTime _to;
    public DateTime To
    {
      get => _to;
      set
      {
        _to = value;
        OnPropertyChanged(nameof(To));
        if (!_isFilterChanging)
        {
          SelectedTimeFrame = FilterTimeFrame.Custom;
          _ = Load();
        }
      }
    }

    public List<FilterTimeFrame> AvailableTimeFrames { get; private set; }
    private FilterTimeFrame _selectedTimeFrame = FilterTimeFrame.Today;
    public FilterTimeFrame SelectedTimeFrame
    {
      get => _selectedTimeFrame;
      set
      {
        _selectedTimeFrame = value;
        OnPropertyChanged(nameof(SelectedTimeFrame));
        if (!_isFilterChanging)
        {
          UpdateTimeRange();
          _ = Load();
        }
      }
    }

    public MitteUserControlViewModel(IEventAggregator eventAggregator, ITimeProvider timeProvider, IMitteClient mitteClient,
      IWpfNotificationsService wpfNotifications, Lot lot)
    {
      _eventAggregator = eventAggregator;
      _timeProvider = timeProvider;
      _mitteClient = mitteClient;
      _wpfNotifications = wpfNotifications;
      _lot = lot;

      AvailableTimeFrames = new[]
      {
        FilterTimeFrame.Custom,
        FilterTimeFrame.Today,
        FilterTimeFrame.Last24Hours,
        FilterTimeFrame.Last5Days,
        FilterTimeFrame.Last7Days,
        FilterTimeFrame.Last2Weeks,
        FilterTimeFrame.CurrentMonth,
        FilterTimeFrame.LastMonth,
      }.ToList();

      // The lot's default is matched to a frame by its Type string; an empty setting or no match
      // falls back to Today.
      FilterTimeFrame? lotDefaultTimeFrame = !string.IsNullOrEmpty(lot.MitteDefaultTimeFrame)
        ? AvailableTimeFrames.FirstOrDefault(x => x.Type == lot.MitteDefaultTimeFrame)
        : null;
      // Because _isFilterChanging is false here, this assignment already computes the range and
      // starts the first load.
      SelectedTimeFrame = lotDefaultTimeFrame ?? FilterTimeFrame.Today;
    }


    /// <summary>
    /// A new command object is built each time this property is read.
    /// </summary>
    public ICommand RefreshCommand => new ErrorHandlingDelegateCommand<object?>(async page =>
    {
      await Load();
    });

    private async Task Load()
    {
      // A reversed window is reported through the error fields and nothing is fetched, so the
      // previous lists stay on screen.
      if (From > To)
      {
        IsError = true;
        ErrorMessage = "Incorrect interval";
        return;
      }
      IsError = false;
      ErrorMessage = "";
      IsLoading = true;
      // Order matters: LoadSessions hands the PlannedUses just loaded to each session.
      await LoadPlannedUses();
      await LoadSessions();
      IsLoading = false;
    }

    private async Task LoadPlannedUses()
    {
      // Without a location id this returns early and leaves PlannedUses unchanged.
      if (string.IsNullOrEmpty(_lot.MitteLocationId))
        return;

      GetMittePlannedUsesResponse response = await _mitteClient.GetMittePlannedUsesAsync(_lot.MitteLocationId, From, To);
      // A failed response only raises a notification. The list is still replaced, either by the
      // returned data or by an empty list when Data is null.
      if (!response.Success)
      {
        _wpfNotifications.Error("Error loading Planned uses.");
      }

      PlannedUses = response.Data ?? [];
    }

    private async Task LoadSessions()
    {
      if (string.IsNullOrEmpty(_lot.MitteLocationId))
        return;

      var actualSessionsResults = await _mitteClient.GetMitteSessionsAsync(_lot.MitteLocationId, From, To);
      if (!actualSessionsResults.Success)
      {
        _wpfNotifications.Error("Error loading Sessions.");
      }

      // Each returned session is wrapped in a MitteSessionViewModel that also receives the planned
      // uses, client, notification service and lot. A null Data gives an empty list.
      Sessions = actualSessionsResults.Data?.Select(x => new MitteSessionViewModel(x, PlannedUses, _mitteClient, _wpfNotifications, _lot)).ToList()
        ?? [];
    }

    private void UpdateTimeRange()
    {
      (DateTime start, DateTime end)? result = SelectedTimeFrame.GetTimeRange(_timeProvider.Now.LocalDateTime);
      if (result == null)
        return;
      // The flag covers both assignments, so only the caller's single Load runs.
      _isFilterChanging = true;
      From = result.Value.start;
      To = result.Value.end;
      _isFilterChanging = false;
    }

  }
}
