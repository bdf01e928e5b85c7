/*
 * Loads the location incident window for a lot, lane, call and station in two stages.
 * LoadLocationIncidentDataAsync first cancels any earlier load through a shared cancellation
 * source. It then disposes the previous dashboard, IP parking and Inex control view models and
 * resets per-call state. After that it builds the core tabs, menus and call controls, checking the
 * token between steps so that a newer load can stop it. Midway it starts LoadAdditionalTabs with
 * the same token, without awaiting it, to build the optional tabs and the video stream window.
 * Failures inside both stages' try blocks become a false result, a notification or a log entry
 * instead of being thrown.
 */
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using RestSharp;
using Telerik.Windows;
using Telerik.Windows.Controls;
using PushTimer = System.Timers.Timer;
using System.Buffers;
using System.Diagnostics;
using System.Text.Json;
using System.Timers;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.View.Controls.Inex;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Jalvorix.Utils.Core.Helpers;
using Jalvorix.Utils.Core.TimeService;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel  : ViewModelBase, IDisposable, INotificationSubscriber
    {
        /// <summary>
        /// Loads the location incident data with cancellation support
        /// </summary>
        private async Task<bool> LoadLocationIncidentDataAsync(Lot lot, Lane lane, Call call, Station station)
        {
            // Cancel any previous background loading operation
            var newCancellationToken = new CancellationTokenSource();
            // Swapping in the new source atomically makes the latest load the only owner of
            // _backgroundLoadCancellationToken. The previous source is then cancelled, so the
            // earlier load, and the additional-tab stage it started, throw at their next
            // ThrowIfCancellationRequested check and stop.
            var oldToken = Interlocked.Exchange(ref _backgroundLoadCancellationToken, newCancellationToken);
            oldToken?.Cancel();
            oldToken?.Dispose();

            var stopwatch = Stopwatch.StartNew();
            // The scope adds the lot name, lot number and lane number to every log entry written
            // inside it; null-conditional access keeps this logging working when lot or lane is
            // null.
            using (_logger.BeginScope(new Dictionary<string, object?> { { "LotName", lot?.Name }, { "LotNumber", lot?.Number }, { "LaneNumber", lane?.Number } }))
            {
                var cancelToken = newCancellationToken.Token;
                _logger.LogInformation("Loading location incident data started. Lot = {lotName}, lane number = {laneNumber}.",
                    lot?.Name, lane?.Number);

                // Dispose previously loaded components
                var ipParking = (_ipParkingUserControl?.DataContext as IPParkingUserControlViewModel);
                // The previous controls' view models are disposed and the references dropped
                // before anything is built for the new lot.
                ipParking?.Dispose();
                _ipParkingUserControl = null;

                var dashboard = (_dashboardUserControl?.DataContext as DashboardUserControlViewModel);
                dashboard?.Dispose();
                _dashboardUserControl = null;

                var inex = (_inexUserControl?.DataContext as InexUserControlViewModel);
                inex?.Dispose();
                _inexUserControl = null;

                // Subscribe to charikar events
                SubscribeOnAutofillDataEvent();
                // Cleared after re-subscribing, so autofill data collected for the previous lot
                // does not carry over into this one.
                _autofillDataCollection.Clear();
                // _isLoading stays true for the whole try block; finally resets it whether the
                // load completes, is cancelled or fails.
                _isLoading = true;
                _isCallClosedByAgent = false;
                _isVended = false;

                try
                {
                    // A station id is taken only when a station arrives without a lane.
                    if (station != null && lane == null)
                        IncomingCallNoodoeStationId = station.StationID;

                    ResetVendGateFlag();
                    OnPropertyChanged("CategorySelectorEnabled");
                    OnPropertyChanged("SmsEnabled");

                    _cachedLotFields.Clear();

                    Lanes.Clear();
                    // The list is cleared first and then refilled with this lot's lanes, excluding
                    // OCR lanes.
                    Lanes.AddRange(_locationDataProvider.Lanes
                        .Where(x => x.LotId == lot.Id && x.IsOcrLane == false)
                        .ToList());

                    Lot = lot;
                    Lane = lane;
                    _logger.LogInformation("Lot and lane assigned. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    // Cache revenue control
                    var revenueControlsFromDatabase = _callCenterService.RevenueControls
                        .FirstOrDefault(x => x.Id == Lot.RevenueControlManufacturerId);
                    // The manufacturer is looked up by id in the call center service's list; when
                    // nothing matches, FirstOrDefault yields null and null is assigned.
                    Lot.RevenueControlManufacturer = revenueControlsFromDatabase;

                    _call = call;
                    // Lot must be set and RegionId must have a value. Otherwise the exception
                    // thrown here ends in the general catch, which shows a notification and
                    // returns false. When no call center matches the region, an empty CallCenter
                    // is used instead of null.
                    _callCenter = _callCenterService.GetNearestCallCenterByRegion(Lot.RegionId!.Value) ?? new CallCenter();
                    _logger.LogInformation("Call center defined. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    OnPropertyChanged("ShowCloseButton");

                    // With no call the window is opened without a live call, and the agent's
                    // presence is published as Simulate together with the lot's display name.
                    if (_call == null)
                    {
                        _changePresence.Publish(AgentPresence.SetPresence(Presence.Simulate, $"Simulate {lot.DisplayName}"));
                    }

                    InitializeCallState();
                    _logger.LogInformation("Call state initialized. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);
                    // This is awaited, so a newer load can cancel the token while it runs; the
                    // check right after it stops this load before any tab is built.
                    await InitializeRulesAndFieldsAsync(lot);
                    _logger.LogInformation("Rules and fields initialized. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);
                    cancelToken.ThrowIfCancellationRequested();

                    // Continue with remaining initialization
                    ShowTimers();
                    _logger.LogInformation("Timers shown. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    // The app name decides the tab order. For "SMF" or "IxroNor" the order is
                    // dashboard, IP parking, then location info. For any other name the dashboard
                    // is skipped, and IP parking is built after location info by the block below.
                    if (_appInfoProvider.AppName == "SMF" || _appInfoProvider.AppName == "IxroNor")
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        ShowDashboardTab();
                        cancelToken.ThrowIfCancellationRequested();
                        ShowIPParkingTab();
                        _logger.LogInformation("IPParking dashboard built. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);
                    }

                    cancelToken.ThrowIfCancellationRequested();
                    ShowLocationInfoTab();
                    _logger.LogInformation("Location info tab added. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    if (_appInfoProvider.AppName != "SMF" && _appInfoProvider.AppName != "IxroNor")
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        ShowIPParkingTab();
                        _logger.LogInformation("IPParking tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);
                    }
                    cancelToken.ThrowIfCancellationRequested();
                    UpdateCallIcon();
                    // After this check LoadAdditionalTabs starts with the same token. Its task is
                    // not awaited, so the steps below continue and its errors are handled inside
                    // it.
                    cancelToken.ThrowIfCancellationRequested();

                    // Launch loads in background. Heavy tabs will be loaded later
                    LoadAdditionalTabs(lot, lane, call, stopwatch.ElapsedMilliseconds, cancelToken);

                    // Subscribe to events
                    cancelToken.ThrowIfCancellationRequested();
                    SubscribeOnEvents();
                    _logger.LogInformation("Subscribed to events. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    // Example: a lot whose time zone is currently at UTC−5 gives −05:00. A lot
                    // without a time zone falls back to the global default offset.
                    _selectedLocationOffset = Lot != null && Lot.TimeZone != null ?
                        Lot.TimeZone.GetCurrentUtcOffset() :
                        _callCenterTimeOffsetProvider.GlobalDefaultTimeOffset;

                    // Initialize revenue menu
                    cancelToken.ThrowIfCancellationRequested();
                    InitRevenueMenu(_selectedLocationOffset);
                    _logger.LogInformation("Revenue menu initialized. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    // Initialize power automate menu
                    cancelToken.ThrowIfCancellationRequested();
                    InitPowerAutomateMenu();
                    _logger.LogInformation("Power automate initialized. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);

                    // Publish as successfully opened incident dialog
                    cancelToken.ThrowIfCancellationRequested();
                    // The window is marked opened only after every earlier step succeeded and this
                    // load was still the current one at the check above.
                    _locationIncidentWindowStateProvider.IsOpened = true;

                    // Load call controls
                    await _callControlsViewModel.LotLoadedAsync(Lot);
                    _logger.LogInformation("Call controls lot loaded event handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);
                    // While the call has not ended, the call controls are visible only when the
                    // call service does not report an IxroNor SIP call.
                    if (IsNotEnded)
                        _callControlsViewModel.Visible = !_callService.IsIxroNorSIP();
                    cancelToken.ThrowIfCancellationRequested();
                    // Not awaited: a pool thread waits three seconds and then publishes the
                    // additional height through the UI dispatcher. The token is not checked
                    // inside, so this still runs after a cancellation. Nothing is published when
                    // Application.Current is null.
                    _ = Task.Run(async () =>
                    {
                        System.Threading.Thread.Sleep(3000); // Wait for call controls window to load and compute width
                        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                        {
                            _eventAggregator
                                .GetEvent<PubSubEvent<ChangeLocationHeightEventArgument>>()
                                .Publish(
                                    new ChangeLocationHeightEventArgument { Height = CallControlsAdditionalHeightProvider.AdditionalHeight });
                        });
                    });

                    // Set default active incident tab
                    if (_appInfoProvider.AppName == "SMF" || _appInfoProvider.AppName == "IxroNor")
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        // The dashboard tab is preferred as the initially selected tab, and the IP
                        // parking tab is the fallback. If neither exists, the selection is left
                        // unchanged. Each tab's Header is assumed non-null here.
                        var ipParkingSelectedTabItem = TabItems.FirstOrDefault(item => item.Header!.Equals(DashboardTabHeader));
                        if (ipParkingSelectedTabItem != null) SelectedTabItem = ipParkingSelectedTabItem;
                        else
                        {
                            var dashboardSelectedTabItem = TabItems.FirstOrDefault(item => item.Header!.Equals(IpParkingTabHeader));
                            if (dashboardSelectedTabItem != null) SelectedTabItem = dashboardSelectedTabItem;

                        }
                    }

                    // Publish as opened incident dialog
                    _eventAggregator
                        .GetEvent<OpenIncidentWindowEvent>()
                        .Publish();

                }
                catch (OperationCanceledException cancelEx)
                {
                    // This catch comes before the general one because OperationCanceledException
                    // derives from Exception. A load replaced by a newer one is only logged as a
                    // warning and shows nothing to the agent.
                    _logger.LogWarning(cancelEx, "Loading incident location cancelled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds);
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other failure is shown to the agent as a notification carrying the
                    // exception message; no log entry is written for it here.
                    _wpfNotifications.Error($"An error occurred while loading incident location window: {ex.Message}");
                    return false;
                }
                finally
                {
                    _isLoading = false;
                    _logger.LogInformation(
                        "Loading location incident data finished. Lot = {lotName}, lane number = {laneNumber}. Time: {LoadTimeFromStart} ms",
                        lot?.Name, lane?.Number, stopwatch.ElapsedMilliseconds);
                }
            }

            // Reached with true only when the try block ran to its end; both catch blocks return
            // false first.
            return true;
        }

        /// <summary>
        /// Uses the token of the load that started it, so a newer load stops it at the next check.
        /// Elapsed times are offset by loadStartDurationMsec to continue the main stage's timeline.
        /// For example, with the main stage at 1200 ms and 300 ms spent here, an entry reports 1500
        /// ms.
        /// </summary>
        private async Task LoadAdditionalTabs(Lot lot, Lane lane, Call call, long loadStartDurationMsec, CancellationToken cancelToken)
        {
            var stopwatch = Stopwatch.StartNew();
            using (_logger.BeginScope(new Dictionary<string, object?> { { "LotName", lot?.Name }, { "LotNumber", lot?.Number }, { "LaneNumber", lane?.Number } }))
            {
                try
                {
                    cancelToken.ThrowIfCancellationRequested();
                    // Optional tabs initialization
                    ShowParkBaseTab();
                    _logger.LogInformation("ParkingBase tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowParkonectTab();
                    _logger.LogInformation("Parkonnect tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowConfluenceTab();
                    _logger.LogInformation("Confluence tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    // Launch the "Video stream window" as early as possible and continue with other initializations.
                    // It can take up to several seconds to complete due to async token retrieval and player window init/stop calls.
                    _logger.LogInformation("Video stream window initialization started. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);
                    cancelToken.ThrowIfCancellationRequested();
                    // Started without awaiting and without the token, so the remaining tabs are
                    // built in the meantime and cancellation does not stop it. The continuation
                    // logs once the task ends, whether it succeeded, failed or was cancelled.
                    var videoStreamWindowTask = ShowVideoStreamWindowAsync(lot, lane, call);
                    _ = videoStreamWindowTask.ContinueWith(_ => _logger.LogInformation("Video stream window shown/initialized. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec), TaskScheduler.Default);

                    cancelToken.ThrowIfCancellationRequested();
                    // Noodoe charikar so take a priority before Ocra
                    InitializeNoodoeFeature();
                    _logger.LogInformation("Noodoe initialized. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowOcraTab();
                    _logger.LogInformation("Ocra tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowMitteTab();
                    _logger.LogInformation("Mitte tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowParkchirpTab();
                    _logger.LogInformation("Parkchirp tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowInexTab();
                    _logger.LogInformation("Inex tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowScreenTabs();
                    _logger.LogInformation("Screen tabs handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);

                    cancelToken.ThrowIfCancellationRequested();
                    ShowHistoryTab();
                    _logger.LogInformation("History tab handled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);
                }
                catch (OperationCanceledException cancelEx)
                {
                    // Cancellation here is expected whenever a newer load starts, so it is logged
                    // at information level, below the main stage's warning.
                    _logger.LogInformation(cancelEx, "Loading additional tabs cancelled. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);
                }
                catch (Exception ex)
                {
                    // Other failures are only logged. Tabs built before the failing step remain,
                    // and the later steps are skipped.
                    _logger.LogError(ex, "Loading additional tabs failed. {LoadTimeFromStart} ms from start loading.", stopwatch.ElapsedMilliseconds + loadStartDurationMsec);
                }
                finally
                {
                    // Disable the IsTabsLoading flag to ensure the loading indicator is hidden even if an error occurs
                    IsTabsLoading = false;
                }
            }
        }
    }
}
