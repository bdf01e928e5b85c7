/*
 * Connects the location incident window to EV charger stations, network ping status and
 * PowerAutomate integrations. InitializeNoodoeFeature loads the lot's charger site, replaces the
 * EV charger child view model, adds a tab for it on the UI thread and then picks the station named
 * by the incoming call. Setting SelectedStation publishes the change and fetches station details
 * into the child view model. Charging, reset and maintenance commands arrive through event
 * aggregator subscriptions and run against the Noodoe client on background tasks. These commands
 * record flags and the last used port, which AddNoodoeDataToIncident later copies into the save
 * request together with a fetched charge session.
 */
using CommandLine;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prism.Events;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.CC4All;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.MultiVideoStream;
using Jalvorix.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel : ViewModelBase, IDisposable, INotificationSubscriber
    {

        #region ===== EVChargersControlViewModel =============================

        /// <summary>
        /// Setting this is not a plain assignment, and nothing compares old and new values, so
        /// assigning the same station again republishes and refetches. The setter raises the
        /// change, publishes SelectedStationChangedEvent (null included), then starts the fetch
        /// without awaiting it.
        /// </summary>
        public SiteStationInfo SelectedStation
        {
            get => _selectedStation;
            set
            {
                _selectedStation = value;
                OnPropertyChanged(nameof(SelectedStation));

                _eventAggregator.GetEvent<SelectedStationChangedEvent>().Publish(value);

                UpdateEvChargerControlViewModelStationAsync(value);
            }
        }

        /// <summary>
        /// Started without awaiting from the SelectedStation setter, so the setter returns before
        /// the station details arrive and the child view model keeps its previous Station until
        /// then.
        /// </summary>
        private async void UpdateEvChargerControlViewModelStationAsync(SiteStationInfo selectedStationInfo)
        {
            // Nothing happens before InitializeNoodoeFeature has created the child view model,
            // which is why that method assigns SelectedStation only after creating it.
            if (EVChargersControlViewModel == null)
                return;

            if (selectedStationInfo == null)
            {
                EVChargersControlViewModel.Station = null;
            }
            else
            {
                // The child view model receives details fetched by StationID rather than the entry
                // taken from Site.Stations.
                var noodoeStationResponse = await _noodoeClient.GetNoodoeStationAsync(selectedStationInfo.StationID);
                EVChargersControlViewModel.Station = noodoeStationResponse.Station;

                // Autofill data is published on the thread pool. The last used port passed here is
                // null until a start or stop command has recorded one.
                await Task.Run(() => _autofillingDataPublisher.PublishNoodoeAutofilling(Site, EVChargersControlViewModel.Station, null, _nodooeStationLastUsedPort));
            }
        }

        public IssuePanelEVChargerUserControlViewModel EVChargersControlViewModel
        {
            get => _evChargersControlViewModel;
            set
            {
                _evChargersControlViewModel = value;
                OnPropertyChanged(nameof(EVChargersControlViewModel));
            }
        }

        public string IncomingCallNoodoeStationId
        {
            get => _incomingCallNoodoeStationId;
            set
            {
                _incomingCallNoodoeStationId = value;
                OnPropertyChanged(nameof(IncomingCallNoodoeStationId));
            }
        }

        /// <summary>
        /// Runs only when a lot exists, the customer config enables EV chargers, the lot enables
        /// Noodoe and has a location id; otherwise nothing changes. The site request blocks the
        /// calling thread through AsyncHelper.RunSync.
        /// </summary>
        private void InitializeNoodoeFeature()
        {
            if (Lot != null && _customerConfig.Config.EVChargersEnabled && Lot.NoodoeEnabled && !string.IsNullOrEmpty(Lot.NoodoeLocationId))
            {
                var siteResponse = AsyncHelper.RunSync(async () => await _noodoeClient.GetLocationNoodoeSiteAsync(Lot.NoodoeLocationId));
                Site = siteResponse.Site;

                // Without a site, no child view model, tab or station selection is created, and
                // IsEVChargerLocation is left as it was.
                if (Site == null)
                    return;

                if (!IsEVChargerLocation)
                {
                    IsEVChargerLocation = true;
                    // IsEVChargerLocation was set to true on the line above, so this picks
                    // EVChargers; problems are then refreshed synchronously on the UI thread.
                    CategoryType = IsEVChargerLocation ? (long)HelpCategoryType.EVChargers : (long)HelpCategoryType.Problems;

                    Application.Current.Dispatcher.Invoke(RefreshProblems);
                }

                // Disposes any child view model left from an earlier initialization before the new
                // one replaces it.
                EVChargersControlViewModel?.Dispose();

                EVChargersControlViewModel = new IssuePanelEVChargerUserControlViewModel(_eventAggregator, _loggerFactory.CreateLogger<IssuePanelEVChargerUserControlViewModel>(), _wpfNotifications);

                // Dispatcher.Invoke waits until the dispatcher runs this at Background priority.
                // The tab is matched by its header caption, so repeated initialization adds it at
                // most once, and a newly added tab is selected.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var noodoeTabItem = TabItems.FirstOrDefault(item => item.Header.Equals(NoodoeTabCaption));

                    if (noodoeTabItem == null)
                    {
                        var noodoeUserControl = _controlFactory.CreateNoodoeUserControl(Lot, _noodoeClient, Site);
                        noodoeTabItem = new TabItem
                        {
                            Header = NoodoeTabCaption,
                            Content = noodoeUserControl,
                            IsSelected = true
                        };
                        TabItems.Add(noodoeTabItem);
                    }
                },DispatcherPriority.Background);

                // Assigned last so the child view model already exists when the setter pushes
                // details into it. A null or unmatched incoming station id gives a null selection,
                // which clears the child's Station.
                SelectedStation = Site.Stations.FirstOrDefault(station => station.StationID
                    .Equals(IncomingCallNoodoeStationId, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Every read is null-guarded, so for a lot without chargers the request gets nulls and
        /// false flags. The command flags and port are whatever the handlers below recorded during
        /// this incident.
        /// </summary>
        private void AddNoodoeDataToIncident(SaveIncidentRequest incident)
        {
            incident.NoodoeStationId = SelectedStation?.StationID;
            incident.NoodoeStationChargeStarted = _nodooeStationChargingStarted;
            incident.NoodoeStationChargeStopped = _nodooeStationChargingStopped;
            incident.NoodoeStationReseted = _nodooeStationReseted;
            incident.NoodoeStationMaintenaceModeLastAction = _nodooeStationMaintenanceModeLastAction;

            var noodoeStation = EVChargersControlViewModel?.Station;
            // GetSession makes blocking network calls, but only after a start or stop command has
            // recorded a port.
            var noodoeSession = GetSession(SelectedStation?.StationID);

            incident.NoodoeStationInfo = new NoodoeStationInfo
            {
                SiteId = Site?.SiteID,
                SiteName = Site?.Name,
                SiteCountry = Site?.Country,
                SiteState = Site?.State,
                SiteAddress = Site?.Address,
                SiteDescription = Site?.Description,
                SiteAccessType = Site?.AccessType.ToString(),

                StationID = noodoeStation?.StationID,
                StationSerialNumber = noodoeStation?.SerialNumber,
                StationMaintenanceMode = noodoeStation?.Settings?.MaintenanceMode ?? false,

                StationPortID = _nodooeStationLastUsedPort?.PortID,
                StationPortStatus = _nodooeStationLastUsedPort?.Status.ToString(),
                StationPortAmperage = _nodooeStationLastUsedPort?.Amperage.Current,
                StationPortVoltage = _nodooeStationLastUsedPort?.Voltage.Current,
                ConnectorType = _nodooeStationLastUsedPort?.Connectors?.FirstOrDefault()?.ConnectorType.ToString(),
                ConnectorDescription = _nodooeStationLastUsedPort?.Connectors?.FirstOrDefault()?.Description,
                ConnectorPowerType = _nodooeStationLastUsedPort?.Connectors?.FirstOrDefault()?.PowerType,
                ConnectorMaxAmperage = _nodooeStationLastUsedPort?.Connectors?.FirstOrDefault()?.MaxAmperage,
                ConnectorMaxVoltage = _nodooeStationLastUsedPort?.Connectors?.FirstOrDefault()?.MaxVoltage,
                
                ChargeDuration = noodoeSession?.ChargingInfo?.ChargeDuration,
                ChargeSessionID = noodoeSession?.ChargeSessionID,
                DriverEmail = noodoeSession?.Driver?.Email,
                EnergyDelivered = noodoeSession?.ChargingInfo?.EnergyDelivered,
                SessionStartTime = noodoeSession?.SessionStartTime,
                SessionEndTime = noodoeSession?.SessionEndTime,
                PlugInTime = noodoeSession?.ChargingInfo?.PlugInTime,
                PlugOutTime = noodoeSession?.ChargingInfo?.PlugOutTime,
                OccupancyStartTime = noodoeSession?.ChargingInfo?.OccupancyStartTime,
                OccupancyEndTime = noodoeSession?.ChargingInfo?.OccupancyEndTime,

                ContactEmail = Site?.Contact?.Email,
                ContactName = Site?.Contact?.Name,
                ContactPhone = Site?.Contact?.Phone
            };
        }

        /// <summary>
        /// Two-step lookup: lists the station's sessions over the past day, takes the first entry
        /// returned, then fetches that session's full detail by its id. Returns null when no port
        /// was recorded, when the list call fails or returns nothing, or when the detail call
        /// fails.
        /// </summary>
        private ChargeSession GetSession(string stationId)
        {
            ChargeSession chargeSession = null;

            if (_nodooeStationLastUsedPort == null)
                return chargeSession;

            // Example: called at 10:00, the window runs from 10:00 the previous day to 10:00 now;
            // the two DateTimeOffset.Now reads are taken separately.
            var noodoeStationChargeSessionsResponse = AsyncHelper.RunSync(async () => await _noodoeClient.GetNoodoeStationChargeSessionsAsync(
                stationId, DateTimeOffset.Now.Subtract(TimeSpan.FromDays(1)), DateTimeOffset.Now));

            if (!noodoeStationChargeSessionsResponse.Success)
                return chargeSession;

            var noodoeStationChargeSessionLastInfo = noodoeStationChargeSessionsResponse?.Data?.FirstOrDefault();

            if (noodoeStationChargeSessionLastInfo == null)
                return chargeSession;

            var noodoeStationChargeSessionResponse = AsyncHelper.RunSync(async () =>
                await _noodoeClient.GetNoodoeChargeSessionAsync(noodoeStationChargeSessionLastInfo.ChargeSessionID));

            if (noodoeStationChargeSessionResponse.Success)
                chargeSession = noodoeStationChargeSessionResponse.ChargeSession;

            return chargeSession;
        }

        /// <summary>
        /// Unsubscribes first, so calling this twice does not register each handler twice and send
        /// every command to the station twice.
        /// </summary>
        private void SubscribeToNoodoeEvents()
        {
            UnsubscribeFromNoodoeEvents();

            _startChargingEvent = _eventAggregator.GetEvent<StartChargingEvent>().Subscribe(HandleStartCharging);
            _stopChargingEvent = _eventAggregator.GetEvent<StopChargingEvent>().Subscribe(HandleStopCharging);
            _softResetEvent = _eventAggregator.GetEvent<SoftResetEvent>().Subscribe(HandleSoftReset);
            _setMaintenanceModeEvent = _eventAggregator.GetEvent<SetMaintenanceModeEvent>().Subscribe(HandleSetMaintenanceMode);
        }

        /// <summary>
        /// The null checks cover the case where SubscribeToNoodoeEvents never ran. The tokens are
        /// kept after unsubscribing.
        /// </summary>
        private void UnsubscribeFromNoodoeEvents()
        {
            if (_startChargingEvent != null)
                _eventAggregator.GetEvent<StartChargingEvent>().Unsubscribe(_startChargingEvent);

            if (_stopChargingEvent != null)
                _eventAggregator.GetEvent<StopChargingEvent>().Unsubscribe(_stopChargingEvent);

            if (_softResetEvent != null)
                _eventAggregator.GetEvent<SoftResetEvent>().Unsubscribe(_softResetEvent);

            if (_setMaintenanceModeEvent != null)
                _eventAggregator.GetEvent<SetMaintenanceModeEvent>().Unsubscribe(_setMaintenanceModeEvent);
        }

        /// <summary>
        /// The flag and port are recorded before the request is sent, so the incident reports the
        /// attempt even if the call fails. The background task reads SelectedStation and
        /// SelectedPort when it runs, not when the command arrived. Its result is published for the
        /// UI and tracked, and exceptions go to LogExceptions.
        /// </summary>
        private void HandleStartCharging()
        {
            _nodooeStationChargingStarted = true;
            _nodooeStationLastUsedPort = EVChargersControlViewModel?.SelectedPort;

            Task.Run(async () =>
            {
                var response = await _noodoeClient.StartChargingNoodoeStationAsync(SelectedStation.StationID, 
                    EVChargersControlViewModel.SelectedPort.PortID);

                _eventAggregator.GetEvent<StartChargingResultEvent>().Publish(response);
                _analyticsTracker.TrackEvent(AnalyticsEventType.StartCharging,
                    new { SelectedStation?.StationID, EVChargersControlViewModel.SelectedPort.PortID, Result = response });

            }).LogExceptions();
        }

        /// <summary>
        /// Same pattern as start charging: the flag and port are recorded first, then the request
        /// runs in the background and its result is published and tracked.
        /// </summary>
        private void HandleStopCharging()
        {
            _nodooeStationChargingStopped = true;
            _nodooeStationLastUsedPort = EVChargersControlViewModel?.SelectedPort;

            Task.Run(async () =>
            {
                var response = await _noodoeClient.StopChargingNoodoeStationAsync(SelectedStation.StationID, 
                    EVChargersControlViewModel.SelectedPort.PortID);

                _eventAggregator.GetEvent<StopChargingResultEvent>().Publish(response);
                _analyticsTracker.TrackEvent(AnalyticsEventType.StopCharging,
                    new { SelectedStation?.StationID, EVChargersControlViewModel.SelectedPort.PortID, Result = response });

            }).LogExceptions();
        }

        /// <summary>
        /// A reset does not touch the last used port, so the session lookup stays tied to the last
        /// start or stop command.
        /// </summary>
        private void HandleSoftReset()
        {
            _nodooeStationReseted = true;

            Task.Run(async () =>
            {
                var response = await _noodoeClient.ResetNoodoeStationAsync(SelectedStation.StationID);
                
                _eventAggregator.GetEvent<SoftResetResultEvent>().Publish(response);
                _analyticsTracker.TrackEvent(AnalyticsEventType.SoftReset, new { SelectedStation?.StationID, Result = response });

            }).LogExceptions();
        }

        /// <summary>
        /// Only the latest action is kept, as the text "Enabled" or "Disabled". The published tuple
        /// carries the requested state alongside the response, so subscribers can tell which
        /// request it answers.
        /// </summary>
        private void HandleSetMaintenanceMode(bool enabled)
        {
            _nodooeStationMaintenanceModeLastAction = enabled ? "Enabled" : "Disabled";

            Task.Run(async () =>
            {
                var response = await _noodoeClient.SetMaintenanceModeNoodoeStationAsync(SelectedStation.StationID, enabled);
                
                _eventAggregator.GetEvent<SetMaintenanceModeResultEvent>().Publish((response.Value, response.Error, Enabled: enabled));
                _analyticsTracker.TrackEvent(AnalyticsEventType.SetMaintenanceMode, 
                    new { SelectedStation?.StationID, Enabled = enabled, Result = response });

            }).LogExceptions();

        }

        /// <summary>
        /// Requires EVChargersControlViewModel to be non-null. Enables each charger control
        /// according to the lot issue's permissions, then blocks to refresh the selected station's
        /// details.
        /// </summary>
        private void UpdateNoodoeControlsForLotIssue(LotIssue lotIssue)
        {
            EVChargersControlViewModel.IsStartChargingControlEnabled = lotIssue.StartChargingEnabled;
            EVChargersControlViewModel.IsStopChargingControlEnabled = lotIssue.StopChargingEnabled;
            EVChargersControlViewModel.IsMaintenanceModeControlEnabled = lotIssue.MaintenanceModeEnabled;
            EVChargersControlViewModel.IsResetControlEnabled = lotIssue.ResetStationEnabled;

            if (SelectedStation != null)
                EVChargersControlViewModel.Station = AsyncHelper.RunSync(async () => (await _noodoeClient.GetNoodoeStationAsync(SelectedStation.StationID)).Station);
        }

        /// <summary>
        /// Clears the location state so the next InitializeNoodoeFeature starts from scratch; the
        /// child view model, command flags and last used port are not reset here.
        /// </summary>
        private void CleanupNoodoeStateOnClose()
        {

            IsEVChargerLocation = false;
            Site = null;
            IncomingCallNoodoeStationId = null;
        }

        #endregion

        #region ===== Duration of notification in taskbar popup ==============

        public Duration Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        #endregion

        #region ===== VM Notification =========================================

        /// <summary>
        /// Whitespace-only text counts as no notification; the NotificationText setter raises this
        /// property too, so bindings follow it.
        /// </summary>
        public bool IsNotificationExists => !string.IsNullOrWhiteSpace(NotificationText);

        public string NotificationText
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                OnPropertyChanged(nameof(NotificationText));
                OnPropertyChanged(nameof(IsNotificationExists));
            }
        }

        #endregion

        #region ==== PING ====================================================

        /// <summary>
        /// Raises a change only when the value differs, so a steady stream of identical ping
        /// results leaves bindings untouched.
        /// </summary>
        public bool IsPingError
        {
            get => _isPingError;
            set
            {
                if (_isPingError != value)
                {
                    _isPingError = value;
                    OnPropertyChanged(nameof(IsPingError));
                }
            }
        }

        public string PingText
        {
            get => _pingText;
            set
            {
                if (_pingText != value)
                {
                    _pingText = value;
                    OnPropertyChanged(nameof(PingText));
                }
            }
        }


        private void SubscribeToPingEvents()
        {
            UnsubscribeFromPingEvents();
            _pingEvent = _eventAggregator.GetEvent<PingEvent>().Subscribe(OnPingReceived);
        }

        private void UnsubscribeFromPingEvents()
        {
            if (_pingEvent != null)
                _eventAggregator.GetEvent<PingEvent>().Unsubscribe(_pingEvent);
        }
        
        /// <summary>
        /// The checks run in order (network, then the IxroNor API, then the call center API) and
        /// the first failure sets the message. Comparing with false means a null pingData or a null
        /// flag counts as available. Example: network true and API false gives the API message; all
        /// available clears the text.
        /// </summary>
        private void OnPingReceived(PingData pingData)
        {
            if (pingData?.IsNetworkAvailable == false)
            {
                PingText = NetworkUnavailableMessage;
                IsPingError = true;
                return;
            }
            if (pingData?.IsIxroNorApiAvailable == false)
            {
                PingText = NextParkApiUnavailableMessage;
                IsPingError = true;
                return;
            }
            if (pingData?.IsCallCenterApiAvailable == false)
            {
                PingText = CallCenterApiUnavailableMessage;
                IsPingError = true;
                return;
            }

            PingText = string.Empty;
            IsPingError = false;
        }
        #endregion

        #region ===== PowerAutomate Support ===================================

        public PowerAutomateControlViewModel PowerAutomateControlViewModel
        {
            get => _powerAutomateControlViewModel;
            set
            {
                _powerAutomateControlViewModel = value;
                OnPropertyChanged(nameof(PowerAutomateControlViewModel));
            }
        }

        /// <summary>
        /// Computed from PowerAutomateControlViewModel, whose setter does not raise it, so
        /// InitPowerAutomateMenu raises it in its finally block.
        /// </summary>
        public bool PowerAutomateEnabled => PowerAutomateControlViewModel != null;
        public bool PowerAutomateFieldsVisible => !GridVisible && PowerAutomateSearchFieldControls.Count > 0;

        /// <summary>
        /// Leaves the view model null when the lot or lane is missing, the feature is disabled, the
        /// lot's rule set is not found or no integrations apply. The finally block raises
        /// PowerAutomateEnabled on every path, early returns and exceptions included.
        /// </summary>
        private void InitPowerAutomateMenu()
        {
            try
            {
                if (Lot == null || Lane == null)
                {
                    PowerAutomateControlViewModel = null;
                    return;
                }

                if (!_customerConfig.Config.PowerAutomateEnabled)
                {
                    PowerAutomateControlViewModel = null;
                    return;
                }

                var ruleSet = _rulesService.RuleSets.FirstOrDefault(r => r.Id == Lot.RuleSetId);

                if (ruleSet == null)
                {
                    PowerAutomateControlViewModel = null;
                    return;
                }

                var engines = GetPowerAutomateIntegrations().ToList();

                PowerAutomateControlViewModel = engines.Any() ?
                    new PowerAutomateControlViewModel(engines, _eventAggregator, _logger)
                   : null;
            }
            finally
            {
                OnPropertyChanged(nameof(PowerAutomateEnabled));
            }
        }

        /// <summary>
        /// Issue-level integrations count only for issues under Problems that have no LotIssue with
        /// the same IssueId, and lot issues add their own. Example: issue A links PA1, issue B
        /// links PA2, and a lot issue for B links PA3; the result holds PA1 and PA3 but not PA2.
        /// </summary>
        private IEnumerable<PowerAutomateIntegration> GetPowerAutomateIntegrations()
        {
            //Problem- and Issue Level
            var linkedPowerAutomateIntegrationIdsFromProblemOrIssue = Problems
                .SelectMany(problem => problem.Issues)
                .Where(issue => LotIssues.All(lotIssue => lotIssue.IssueId != issue.Id))
                .ToList()
                .Where(issue => issue.PowerAutomate && issue.PowerAutomateIntegrations != null && issue.PowerAutomateIntegrations.Any())
                .SelectMany(issue => issue.PowerAutomateIntegrations)
                .Select(pa => pa.Id);

            //LotIssue-Level
            var linkedPowerAutomateIntegrationIdsFromLotIssue = LotIssues
                .Where(lotIssue => lotIssue.PowerAutomate && lotIssue.PowerAutomateIntegrations != null && lotIssue.PowerAutomateIntegrations.Any())
                .SelectMany(lotIssue => lotIssue.PowerAutomateIntegrations)
                .Select(pa => pa.Id);

            // Union drops duplicate ids, so an integration linked from both levels is returned
            // once.
            var allRelevantIntegrationIds = linkedPowerAutomateIntegrationIdsFromProblemOrIssue
                .Union(linkedPowerAutomateIntegrationIdsFromLotIssue)
                .Distinct();

            // Ids missing from the rules service's integrations are dropped, and the result
            // follows the rules service's order.
            return _rulesService.PowerAutomateIntegrations
                .Where(pai => allRelevantIntegrationIds.Contains(pai.Id))
                .ToList();
        }


        #endregion

    } //End of Class
} // End of Namespace
