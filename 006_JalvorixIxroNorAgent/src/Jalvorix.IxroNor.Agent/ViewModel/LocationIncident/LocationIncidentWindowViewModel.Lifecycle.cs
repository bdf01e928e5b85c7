using AutoMapper;
using CommandLine;
using Hardcodet.Wpf.TaskbarNotification.Interop;
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Prism.Events;
using RestSharp;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telerik.Windows.Data;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.MultiVideoStream;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel : ViewModelBase, IDisposable, INotificationSubscriber
    {
        public ObservableCollection<TimerWidget> Timers { get; } = new ObservableCollection<TimerWidget>();
        private Dictionary<string, object?> _autofillDataCollection = new Dictionary<string, object?>();
        // Pre-built icons for button states
        private readonly BitmapImage _wrapUpIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/CallSubmitAndClose.png"));
        private readonly BitmapImage _endCallIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/CallHangup.png"));
        private readonly BitmapImage _closeWindowIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/CloseWindowButton.png"));
        private readonly string WrapUpButtonCaption = $"Submit &{Environment.NewLine}Close";
        private string _endCallCaption = "";
        private string _endCallTooltip = "";
        private CallCenter _callCenter = new CallCenter();
        private string _title = "Location Incident";
        private readonly List<Ticket> _incidentTickets = new List<Ticket>();
        private string _notificationText = string.Empty;
        public ObservableCollection<IFieldsControl> PowerAutomateSearchFieldControls { get; } = new ObservableCollection<IFieldsControl>();
        private Dictionary<long, Field> _cachedLotFields = new Dictionary<long, Field>();
        private ObservableCollection<Problem> _allProblems = new ObservableCollection<Problem>();
        public ObservableCollection<Problem> Problems { get; } = new ObservableCollection<Problem>();
        public ObservableCollection<Field> Fields { get; } = new ObservableCollection<Field>();
        public ObservableCollection<LotIssue> LotIssues { get; } = new ObservableCollection<LotIssue>();
        public ObservableCollection<IFieldsControl> FieldControls { get; } = new ObservableCollection<IFieldsControl>();
        public ObservableCollection<IBrowserUserControl> RulesControls { get; } = new ObservableCollection<IBrowserUserControl>();
        private ObservableCollection<Field> _resultFields { get; } = new ObservableCollection<Field>();
        public ObservableCollection<Lane> Lanes { get; set; } = new ObservableCollection<Lane>();
        public ObservableCollection<Issue> SelectedProblemIssues { get; } = new ObservableCollection<Issue>();
        private readonly SolidColorBrush _defaultRuleSetColor = new SolidColorBrush(Colors.Gainsboro);
        private SolidColorBrush _ruleSetColor = new SolidColorBrush(Colors.Gainsboro);
        private bool _problemsGridVisible = true;
        public ObservableCollection<TabItem> TabItems { get; } = new ObservableCollection<TabItem>();

        /// <summary>
        /// Initialize the services, data and controls of the incident window.
        /// </summary>
        public LocationIncidentWindowViewModel(
            IEventAggregator eventAggregator,
            IMapper mapper,
            IControlFactory controlFactory,
            IDialogService dialogService,
            ILogger<LocationIncidentWindowViewModel> logger,
            ITimeProvider timeProvider,
            IApplicationInfoProvider appInfoProvider,
            INotificationsService notificationsService,
            ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
            ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider,
            ILocationDataProvider locationDataProvider,
            ILocationClient locationClient,
            ILoggerFactory loggerFactory,
            IWpfNotificationsService wpfNotifications,
            IAuthenticationService authService,
            IOptions<TickerSettings> tickerSettings,
            ICustomerConfigProvider customerConfig,
            IWebRtcConfigProvider webRtcConfig,
            IRulesService rulesService,
            IRulesClient rulesClient,
            ICallCenterService callCenterService,
            ICallService callService,
            IAnalyticsTrackerService analyticsTracker,
            MultiVideoStreamService multiVideoStreamService,
            IIncidentVideoStorageService incidentVideoStorageService,
            IRevenueControlClient revenueControlClient,
            IRevenueControlFactory redesignRevenueControlFactory,
            IAutofillHandlersRegistry autofillHandlersRegistry,
            IAutofillingDataPublisher autofillingDataPublisher,
            INoodoeClient noodoeClient,
            IVoiceBotService vbService,
            IOptions<ParkonectSettings> parkonectSettings,
            IOptions<ConfluenceSettings> confluenceSettings,
            IWorkflowTracker workflowTracker)
        {
            _rulesService = rulesService;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _controlFactory = controlFactory;
            _callCenterService = callCenterService;
            _callService = callService;

            _timeProvider = timeProvider;
            _dialogService = dialogService;
            _parkonectSettings = parkonectSettings.Value;
            _confluenceSettings = confluenceSettings.Value;
            _logger = logger;
            _appInfoProvider = appInfoProvider;
            _notificationsService = notificationsService;
            _revenueControlClient = revenueControlClient;
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
            _locationDataProvider = locationDataProvider;
            _incidentVideoStorageService = incidentVideoStorageService;
            _locationClient = locationClient;
            _vbService = vbService;
            _multiVideoStreamService = multiVideoStreamService;
            _redesignRevenueControlFactory = redesignRevenueControlFactory;
            _rulesClient = rulesClient;
            _loggerFactory = loggerFactory;

            _callControlsViewModel = new CallControlsViewModel(callService, eventAggregator, locationClient,
                                                               analyticsTracker, loggerFactory.CreateLogger<CallControlsViewModel>(), wpfNotifications);
            _tickerSettings = tickerSettings;
            _analyticsTracker = analyticsTracker;
            _customerConfig = customerConfig;
            _webRtcConfig = webRtcConfig;
            _noodoeClient = noodoeClient;
            _wpfNotifications = wpfNotifications;
            _authService = authService;
            _autofillHandlersRegistry = autofillHandlersRegistry;
            _autofillingDataPublisher = autofillingDataPublisher;
            _workflowTracker = workflowTracker;
            
            _changePresence = _eventAggregator.GetEvent<ChangePresenceEvent>();
            _cancelWrapUp = _eventAggregator.GetEvent<CancelWrapUpEvent>();
            
            _rulesService.OnProblemsUpdated += OnRulesServiceProblemsUpdated;
            _rulesService.OnFieldsUpdated += OnRulesServiceFieldsUpdated;

            _notificationsService.Subscribe(this);

            Duration = TimeSpan.FromSeconds(_tickerSettings.Value.Speed);
        }
        
        public async Task<bool> LoadAsync(Lot lot, Lane? lane = null, Station? station = null, Call? call = null)
        {
            var loaded = await LoadLocationIncidentDataAsync(lot, lane, call, station);
            await ProcessVoiceBotResults();
            return loaded;
#if INCIDENT_LOAD_SECOND_DESIGN // the other design's loader: its members exist nowhere
            _lot = lot;
            _lane = lane;
            _call = call;
            var stopwatch = Stopwatch.StartNew();

            await LoadFieldsCacheInBackgroundAsync(lot, lane);

            Loading = true;

            var (stationResults, rulesRoot) = await GetStationsAndRootByLocation(lot, lane, station);
            Lot = lot;
            Lane = lane;
            SiteName = lane?.SiteName; // for header purposes
            lot.Stations = stationResults.ToList();
            Lot = lot;
            Lane = lane;

            var primaryStationData = stationResults.FirstOrDefault();
            _voiceBotCallerId = Lane?.VoiceBotCallerId;
            if (HasNoneCallState)
            {
                var rulesResult = await _rulesService.GetRules(_lot!, _lane!, _cancelToken);

                TabItems.Clear();
                RulesControls.Clear();

                ApplyBaseRulesPage(rulesResult, loadIssues: true, loadSiteInfo: true);

                var processedData = PopulatePolicyFields();
                CurrentStates = processedData.ActiveStates;
                SelectedStation = null;
                GridVisible = true;

                _logger.LogInformation($"Location incident window loaded for no call state in {stopwatch.Elapsed.TotalSeconds}sec");
                TabItems.Add(new TabItem { Header = "Issues", Content = new IncidentIssuesControl { DataContext = this } });
                TabItems.Add(new TabItem { Header = "Fields", Content = new IncidentFieldsControl { DataContext = this } });
                TabItems.Add(new TabItem { Header = "Notes", Content = new IncidentNotesControl { DataContext = this } });
                _logger.LogInformation($"Location incident window full loaded in total {stopwatch.Elapsed.TotalSeconds}sec");

                Loading = false;
                Saving = false;
                _workflowTracker.StopTracking(WorkflowType.IncidentLocationDataFetch, "Location incident window loaded");

                return true;
            }

            var dataLoaded = await LoadAsyncForCallState(lot, lane, station, call);

            stopwatch.Stop();
            TabItems.Add(new TabItem { Header = "Issues", Content = new IncidentIssuesControl { DataContext = this } });
            TabItems.Add(new TabItem { Header = "Fields", Content = new IncidentFieldsControl { DataContext = this } });
            TabItems.Add(new TabItem { Header = "Notes", Content = new IncidentNotesControl { DataContext = this } });
            TabItems.Add(new TabItem { Header = "VoiceBot", Content = new VoiceBotControl { DataContext = _vbService } });
            _workflowTracker.Track(WorkflowType.IncidentUiLoad, "First tab widgets loaded.");
            _logger.LogInformation($"Location incident window loaded in total {stopwatch.Elapsed.TotalSeconds}sec");
            return dataLoaded;
        }

        private void LoadAdditionalTabs(Lot lot, Lane lane, Call? call, long loadStartDurationMsec, CancellationToken cancelToken)
        {
            var stopwatch = Stopwatch.StartNew();
            IsTabsLoading = true;
            _ = Task.Run(async () =>
            {
                if (cancelToken.IsCancellationRequested) return;
                try
                {
                    var showMultiStream = _rulesRoot?.Data?.CallRules?.ShowMultiStream == true;
                    var showPowerAutomateRules = _rulesRoot?.Data?.CallRules?.ShowPowerAutomateRules == true;
                    var showNoodoeRules = _rulesRoot?.Data?.CallRules?.ShowNoodoeRules == true;

                    _workflowTracker.Track(WorkflowType.IncidentUiLoad, "Transit zone check complete.");
                    _workflowTracker.Track(WorkflowType.IncidentUiLoad, "Powerautomate data has been loaded.");

                    var noodoeDataTask = TryLoadNoodoeDataAsync(lot, lane, _cancelToken);
                    var revenueControlDataTask = TryLoadRevenueControlAsync(lot, lane, call, _cancelToken);
                    List<Task> tasks = new List<Task>() { noodoeDataTask, revenueControlDataTask };

                    await Task.WhenAll(tasks);

                    if (IsCallGridVisible)
                    {
                        _workflowTracker.Track(WorkflowType.IncidentUiLoad, "Multi-stream data has been loaded.");
                    }

                    var totalTime = Math.Round((stopwatch.ElapsedMilliseconds + loadStartDurationMsec) / 1000.0, 2);
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        TabItems.Insert(1, new TabItem { Header = "Rules", Content = new IncidentRulesControl { DataContext = this } });
                        
                        EvChargerPage? evChargerPage = _rulesRoot?.Data?.EvChargers;
                        bool hasEVChargerData = evChargerPage != null &&
                            ((evChargerPage.CallFlow?.Count ?? 0) > 0
                                || (evChargerPage.EnforcementReasons?.Count ?? 0) > 0
                                || (evChargerPage.OffBayIssues?.Count ?? 0) > 0
                                || (evChargerPage.InBayIssues?.Count ?? 0) > 0);
                        if (hasEVChargerData)
                        {
                            TabItems.Insert(1, new TabItem { Header = "EVChargers", Content = new IncidentEVChargersControl { DataContext = this } });
                        }

                        if (IsCallGridVisible && !GridVisible)
                        {
                            TabItems.Insert(0, new TabItem { Header = "Call Control", Content = new IncidentCallControlsContainer { DataContext = this } });
                        }

                        string rulesTime = totalTime.ToString("0.0");
                        _workflowTracker.Track(WorkflowType.IncidentUiLoad, "Rules are loaded.");
                        _workflowTracker.StopTracking(WorkflowType.IncidentUiLoad, $"All incident UI related widgets have been loaded in {rulesTime}s");
                        _logger.LogInformation($"Location incident window fully loaded in total {rulesTime}sec");
                    });
                }
                finally
                {
                    IsTabsLoading = false;
                }
            });
#endif
        }
        
        public override ICommand CloseCommand
        {
            get
            {
                return new DispatcherDelegateCommand<LocationIncidentWindow>(
                        async win => await CloseIncidentWindow(win), _ => !Saving)
                    .ObservesProperty(() => Saving);
            }
        }

        /// <summary>
        /// Close command without saving.
        /// </summary>
        public ICommand CloseWindowCommand
        {
            get
            {
                return new DispatcherDelegateCommand<LocationIncidentWindow>(
                    async win => await CloseIncidentWindow(win, false),
                    _ => !Saving && !Loading).ObservesProperty(() => Saving).ObservesProperty(() => Loading);
            }
        }

        private void SubscribeOnEvents()
        {
            SubscribeToPingEvents();
            SubscribeToVendGateEvents();
            SubscribeToPowerAutomateEvents();
            SubscribeToNoodoeEvents();
            SubscribeToCallEvents();
            SubscribeToIncidentEvents();
            SubscribeToSupportEvents();
            SubscribeToTicketEvents();
            SubscribeToSmsEvents();
        }

        private void UnsubscribeFromEvents()
        {
            UnsubscribeFromPingEvents();
            UnsubscribeFromVendGateEvents();
            UnsubscribeFromPowerAutomateEvents();
            UnsubscribeFromNoodoeEvents();
            UnsubscribeFromCallEvents();
            UnsubscribeFromIncidentEvents();
            UnsubscribeFromSupportEvents();
            UnsubscribeFromTicketEvents();
            UnsubscribeFromAutofillDataEvent();
            UnsubscribeFromSmsEvents();
        }

        private async Task CloseIncidentWindow(LocationIncidentWindow win, bool saveIncident = true)
        {
            _notificationsService.ResetSelectedLocation();
            //If we are  closing the window, (regardless of success), make sure we are not on the "current" call anymore.
            if (IsNotEnded)
            {
                await HandleActiveCallTerminationAsync();
                return;
            }
            
            if (saveIncident && !ValidateIncidentData()) return;
            UpdateCallWrappedTime();

            SubscribeToIncidentSavedEvent(win);
            _workflowTracker.StartTracking(WorkflowType.IncidentSave, "");
            Saving = true;
            PublishIncidentEvent(saveIncident);
            _eventAggregator.GetEvent<CloseIncidentWindowEvent>().Publish();
        }

        public void Dispose()
        {
            _rulesService.OnProblemsUpdated -= OnRulesServiceProblemsUpdated;
            _rulesService.OnFieldsUpdated -= OnRulesServiceFieldsUpdated;
            _callControlsViewModel?.Dispose();
            _notificationsService.Unsubscribe(this);
        }

        public void HandleNotification(string notification)
        {
            NotificationText = notification;
        }

        #region IncidentWorkflow
        private SaveIncidentRequest CreateIncident()
        {
            var notesFieldVM = _notesFiledControl is NotesFiledUserControl ctrl
                ? ctrl.GetViewModel<NotesFieldControlViewModel>()
                : null;

            var incidentModel = new SaveIncidentRequest
            {
                GateVend = notesFieldVM?.Vend ?? false,
                ManagerNotified = notesFieldVM?.Alert ?? false,
                Fields = _resultFields,
                LotId = _lot?.Id ?? 0,
                LaneId = _lane?.Id ?? 0,
                ProblemId = SelectedProblem?.Id ?? 0,
                IssueId = SelectedIssue?.Id ?? 0,
                VoiceBotConferenceId = _voiceBotConferenceId,
                IsCallClosedByAgent = _isCallClosedByAgent
            };

            if (IsEVChargerLocation)
            {
                AddNoodoeDataToIncident(incidentModel);
            }
            _workflowTracker.Track(WorkflowType.IncidentSave, "Incident request model created.");
            return incidentModel;
        }

        private void UpdateCallWrappedTime()
        {
            if (_call is { Ended: not null })
            {
                if (_call.IsManualCall)
                {
                    var wrapUpSeconds = (_timeProvider.Now.LocalDateTime - _call.ManualCallWrapupStarted.LocalDateTime).TotalSeconds;
                    _call.WrappedUp = _call.Ended.Value.AddSeconds(wrapUpSeconds);
                }
                else
                {
                    _call.WrappedUp = _timeProvider.Now.LocalDateTime;
                }
            }
        }

        private void PublishIncidentEvent(bool saveIncident = true)
        {
            var incidentModel = CreateIncident();
            var call = _call == null && saveIncident && _callCenter.AllowIncidentWithoutCall
                           ? new Call { CallCenter = "Manual".ToLower() }
                           : _call;

            _eventAggregator.GetEvent<IncidentEvent>().Publish(new IncidentEventArgs
                                                                   {
                                                                       Call = call,
                                                                       Incident = incidentModel
                                                                   });
            
            _workflowTracker.Track(WorkflowType.IncidentSave, "Save incident event published.");
        }

        private void SubscribeToIncidentSavedEvent(Window win)
        {
            if (_incidentSaved != null)
            {
                _eventAggregator.GetEvent<IncidentSavedEvent>().Unsubscribe(_incidentSaved);
            }

            _incidentSaved = _eventAggregator.GetEvent<IncidentSavedEvent>().Subscribe(async incident =>
            {
                await HandleIncidentSavedAsync(incident, win);
            }, true);
        }

        private void ProcessIncidentTickets(long incidentId)
        {
            foreach (var ticket in _incidentTickets)
            {
                ticket.IncidentId = incidentId;
                _eventAggregator.GetEvent<SaveTicketEvent>().Publish(ticket);
            }
            _incidentTickets.Clear();
        }

        private async Task HandleIncidentSavedAsync(Incident incident, Window win)
        {
            try
            {
                Saving = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    base.CloseCommand.Execute(win);

                });

                _workflowTracker.Track(WorkflowType.IncidentSave, "Base CloseCommand executed.");
                UpdateStateAndPresenceOnSave();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Updated State and Presence on save completed.");
                ProcessIncidentTickets(incident.Id);
                _workflowTracker.Track(WorkflowType.IncidentSave, "Incident tickets processed.");
                CleanupCallStateOnClose();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup call state on close completed.");
                CleanupRulesStateOnClose();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup rules state on close completed.");
                CleanupNoodoeStateOnClose();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup noodoe state on close completed.");
                CleanupPowerAutomateStateOnClose();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup power automate state on close completed.");
                CleanupVoiceBotStateOnClose();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup voice bot state on close completed.");
                CleanupAutofillStateOnClose();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup autofill state on close completed.");
                await CleanupVideoResourcesAsync();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup video resources completed.");
                UnsubscribeFromEvents();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Unsubscribe from events completed.");
                CleanupUIControls();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Cleanup UI Controls completed.");
                HideDialogs();
                ClearRulesControls();
                _workflowTracker.Track(WorkflowType.IncidentSave, "Clear rules controls completed.");
                ResetViewModelState();
                _analyticsTracker.TrackEvent(AnalyticsEventType.SubmitAndClose);
                _eventAggregator.GetEvent<VideoPersistedInDiskEvent>().Publish(incident);
                _workflowTracker.StopTracking(WorkflowType.IncidentSave, "Incident successfully saving handled on the Agent side.");
            }
            finally
            {
                var cts = Interlocked.Exchange(ref _backgroundLoadCancellationToken, null);
                if (cts != null)
                {
                    cts.Cancel();       // signal the background task to stop (if it's still running)
                    cts.Dispose();      // releases the CancellationTokenSource resources
                }
            }
        }

        private void UpdateStateAndPresenceOnSave()
        {
            _locationIncidentWindowStateProvider.IsOpened = false;
            _cancelWrapUp.Publish();
            _changePresence.Publish(AgentPresence.SetPresence(Utils.Enums.Presence.Available, "Available"));
        }
        
        private void ResetViewModelState()
        {
            Lot = null;
            CategoryType = (int)Category.SecurityIssues;
            SelectedStation = null;
        }

        private void ClearRulesControls()
        {
            foreach (var control in RulesControls)
            {
                control?.Dispose();
            }
            RulesControls.Clear();
        }
        #endregion IncidentWorkflow

        #region VendGate
        private void ResetVendGateFlag()
        {
            var notesFieldVM = _notesFiledControl is NotesFiledUserControl notesControl
                                   ? notesControl.GetViewModel<NotesFieldControlViewModel>()
                                   : null;

            if (notesFieldVM?.Vend == true)
            {
                notesFieldVM.Vend = false;
                _logger.LogWarning("Vend gate state reseted to false because it was true initially.");
            }
        }

        private void SubscribeToVendGateEvents()
        {
            UnsubscribeFromVendGateEvents();
            _vendGate = _eventAggregator.GetEvent<VendGateEvent>().Subscribe(OnVendGateRequested);
        }

        private void UnsubscribeFromVendGateEvents()
        {
            if (_vendGate != null)
            {
                _eventAggregator.GetEvent<VendGateEvent>().Unsubscribe(_vendGate);
            }
        }

        private void OnVendGateRequested()
        {
            var dtmfTone = Lane?.VendGateCode ?? "";
            Task.Run(async () =>
                     {
                         var succeeded = false;
                         try
                         {
                             if (RevenueControlViewModel is BaseRevenueControlViewModel { IsVendGateEnabled: true } revenueControlViewModel &&
                                 revenueControlViewModel.UseRevenueControlToOpenGate())
                             {
                                succeeded = await revenueControlViewModel.VendGateAsync();
                             }

                             if (!succeeded) //fallback to dtmf tone while (if) in mixed mode
                             {
                                 await _callService.SendDtmfAsync(dtmfTone);
                                 succeeded = true;
                             }
                         }
                         catch (Exception ex)
                         {
                             _logger.LogError(ex, "Failed to send dtmf. DtmfTone: '{dtmfTone}'", dtmfTone);
                         }

                         if (succeeded)
                         {
                             _isVended = succeeded; // for now, even if cannot confirm the vending success, just assume it's opened by agent while on call
                         }

                         _eventAggregator.GetEvent<GateVendedEvent>().Publish(succeeded);
                         _analyticsTracker.TrackEvent(AnalyticsEventType.VendGate);
                     }).LogExceptions();
        }
        #endregion VendGate

        #region IncidentEventsHandlers
        private void SubscribeToIncidentEvents()
        {
            if (_incidentSaveFailedEvent != null)
            {
                _eventAggregator.GetEvent<IncidentSaveFailedEvent>().Unsubscribe(_incidentSaveFailedEvent);
            }

            _incidentSaveFailedEvent = _eventAggregator.GetEvent<IncidentSaveFailedEvent>().Subscribe(OnIncidentSaveFailed);
        }
        private void UnsubscribeFromIncidentEvents()
        {
            _eventAggregator.GetEvent<IncidentSaveFailedEvent>().Unsubscribe(_incidentSaveFailedEvent);
            _eventAggregator.GetEvent<IncidentSavedEvent>().Unsubscribe(_incidentSaved);
        }
        private void OnIncidentSaveFailed(IncidentEventArgs e)
        {
            _workflowTracker.Track(WorkflowType.IncidentSave, "Failed to save incident.");
            _logger.LogError("Failed to save incident {@Incident}", e);
            _wpfNotifications.Error("Failed to save incident, please try again. Error: " + e.ErrorMessage + ".");
            CallIcon = _wrapUpIcon;
            EndCallCaption = WrapUpButtonCaption;
            EndCallTooltip = WrapUpButtonTooltip;
            Loading = false;
            Saving = false;
            _workflowTracker.StopTracking(WorkflowType.IncidentSave, "");
        }
        #endregion IncidentEventsHandlers

        public bool IsEVChargerLocation
        {
            get => _isEVChargerLocation;
            set
            {
                _isEVChargerLocation = value;
                OnPropertyChanged(nameof(IsEVChargerLocation));
                OnPropertyChanged(nameof(IsEVChargersControlVisible));
            }
        }

        public bool IsEVChargersControlVisible => IsEVChargerLocation && !GridVisible;

        public Site? Site
        {
            get => _site;
            set
            {
                _site = value;
                OnPropertyChanged(nameof(Site));
                OnPropertyChanged(nameof(Stations));
                OnPropertyChanged(nameof(SelectedStation));
                OnPropertyChanged(nameof(IsEVChargerLocation));

                if (_site != null)
                {
                    _ = Task.Run(() =>
                    {
                        _autofillingDataPublisher.PublishNoodoeAutofilling(
                            Site, EVChargersControlViewModel?.Station, GetSession(SelectedStation?.StationID),
                            _nodooeStationLastUsedPort);
                    });
                }
            }
        }

        public List<SiteStationInfo> Stations => _site?.Stations ?? new List<SiteStationInfo>();
    }
}
