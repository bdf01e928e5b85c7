/*
 * Handles autofill data published by other parts of the agent and the lifecycle of the call
 * attached to an incident window, and holds that window's state and services. Autofill payloads
 * arrive on an event-aggregator subscription. A registry handler turns each payload into a
 * key/value dictionary, which is merged into the stored autofill collection and then written into
 * the matching generic field controls. For the call, hanging up first checks that the call center
 * API is reachable and then publishes an end-call event. The matching call-ended event stops the
 * on-call timer, starts a wrap-up timer and switches the button to wrap-up. Timer widgets are
 * added and stopped through the WPF dispatcher, and event subscriptions are kept as tokens so they
 * can be removed later.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.View.Controls.Inex;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.CC4All;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.MultiVideoStream;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel : ViewModelBase, IDisposable, INotificationSubscriber
    {
        /// <summary>
        /// Token returned by SubscribeOnAutofillDataEvent and passed back to Unsubscribe in
        /// UnsubscribeFromAutofillDataEvent.
        /// </summary>
        private SubscriptionToken _autofillDataRecievedEvent;

        private const string HangUpButtonCaption = "Hang Up";
        private const string WrapUpButtonTooltip = "Finalize the incident and close the form";
        private const string HangUpButtonTooltip = "End the call";
        /// <summary>
        /// Thresholds in seconds used by every timer widget when there is no call center or its own
        /// OK/warning value is null.
        /// </summary>
        private const int DefaultTimerOkSeconds = 20;
        private const int DefaultTimerWarningSeconds = 40;

        /// <summary>
        /// The call this incident belongs to. It is null when the incident was opened without a
        /// call, which enables ShowCloseButton and a plain wrap-up timer.
        /// </summary>
        private Call _call;
        /// <summary>
        /// Set only when the agent presses the button while it still reads as hang-up, not when it
        /// reads as wrap-up.
        /// </summary>
        private bool _isCallClosedByAgent;
        /// <summary>
        /// Subscription tokens for call events, replaced on every SubscribeToCallEvents call and
        /// removed in UnsubscribeFromCallEvents.
        /// </summary>
        private SubscriptionToken _callEnded;
        private SubscriptionToken _hangupCallFailedEvent;

        private ImageSource _callIcon;
        
        private readonly CallControlsViewModel _callControlsViewModel;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMapper _mapper;
        private readonly IControlFactory _controlFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly IDialogService _dialogService;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger<LocationIncidentWindowViewModel> _logger;
        private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;
        private readonly ILocationDataProvider _locationDataProvider;
        private readonly IAnalyticsTrackerService _analyticsTracker;
        private readonly ICustomerConfigProvider _customerConfig;
        private readonly IWebRtcConfigProvider _webRtcConfig;
        private readonly IWpfNotificationsService _wpfNotifications;
        private readonly IAuthenticationService _authService;

        private CancellationTokenSource? _backgroundLoadCancellationToken;
        private readonly IAutofillHandlersRegistry _autofillHandlersRegistry;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly ICallCenterService _callCenterService;
        private readonly ICallService _callService;
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        private readonly INoodoeClient _noodoeClient;
        private readonly IOptions<TickerSettings> _tickerSettings;
        private readonly INotificationsService _notificationsService;
        private readonly IRulesClient _rulesClient;
        private readonly IRevenueControlClient _revenueControlClient;
        private readonly IRevenueControlFactory _redesignRevenueControlFactory;
        private readonly IRulesService _rulesService;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly ParkonectSettings _parkonectSettings;
        private readonly ConfluenceSettings _confluenceSettings;
        private readonly ILocationClient _locationClient;
        private readonly MultiVideoStreamService _multiVideoStreamService;
        private readonly IIncidentVideoStorageService _incidentVideoStorageService;
        private readonly IVoiceBotService _vbService;
        private readonly IWorkflowTracker _workflowTracker;
        private readonly ChangePresenceEvent _changePresence;
        private readonly CancelWrapUpEvent _cancelWrapUp;
        private int _selectedLocationOffset;
        private bool _isLoading;

        /// <summary>
        /// Backing field of Loading, which is raised while a hang-up is pending and cleared by the
        /// API check, the call-ended handler or the hang-up failure handler.
        /// </summary>
        private bool _loading;
        private bool _saving;
        private bool _isVended;
        private SubscriptionToken _vendGate;

        private SubscriptionToken _incidentSaveFailedEvent;
        private SubscriptionToken _incidentSaved;
        private const string NoodoeTabCaption = "Noodoe";
        #region NodooeStation
        private bool _nodooeStationChargingStarted;
        private bool _nodooeStationChargingStopped;
        private bool _nodooeStationReseted;
        private string _nodooeStationMaintenanceModeLastAction;
        private Port _nodooeStationLastUsedPort;

        private SubscriptionToken _startChargingEvent;
        private SubscriptionToken _stopChargingEvent;
        private SubscriptionToken _softResetEvent;
        private SubscriptionToken _setMaintenanceModeEvent;
        #endregion NodooeStation

        private bool _isEVChargerLocation;
        private Site _site;
        private SiteStationInfo? _selectedStation;

        private IssuePanelEVChargerUserControlViewModel? _evChargersControlViewModel;
        private string _incomingCallNoodoeStationId;

        /// <summary>
        /// AutofillMapping is a semicolon-separated list of payload keys, and each key present in
        /// the payload is written to the field in list order. With mapping "A;B" and both keys
        /// present, the field is set twice, first from A and then from B. Null payload values are
        /// skipped, so the field keeps what it had. A failed set is logged and the loop moves on.
        /// An exception thrown by ConvertValue is not caught here and ends the whole pass.
        /// </summary>
        private void ProcessAutofilling(Dictionary<string, object> values)
        {
            if (values == null)
            {
                return;
            }

            // Only controls that implement IGenericFieldControl take part; other field controls
            // are ignored by autofill.
            var autofilledFieldControls = this.FieldControls.OfType<IGenericFieldControl>();
            foreach (var control in autofilledFieldControls)
            {
                var field = control.GenericFieldViewModel.Field;
                if (!string.IsNullOrEmpty(field.AutofillMapping))
                {
                    var mappings = field.AutofillMapping.Split(';');
                    foreach (var mapping in mappings)
                    {
                        if (values.ContainsKey(mapping))
                        {
                            object fieldValue = values[mapping];
                            if (fieldValue == null)
                            {
                                continue;
                            }
                            // The raw payload value is converted to the field's declared type
                            // before TrySetValue sees it.
                            fieldValue = ConvertValue(fieldValue, field.Type);
                            if (!control.GenericFieldViewModel.TrySetValue(fieldValue, out var exception, true))
                            {
                                _logger.LogError(exception, "Failed to set value {value} by mapping '{fieldmapping}'", fieldValue, mapping);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts only to nullable decimal, bool and int, or to string, and returns other target
        /// types unchanged. Convert.ToInt32 rounds to the nearest even number, so 12.5 becomes 12
        /// and 12.7 becomes 13. A non-numeric string such as "abc" throws FormatException.
        /// </summary>
        private object ConvertValue(object value, Type targetType)
        {
            if (targetType == typeof(decimal?))
            {
                return Convert.ToDecimal(value);
            }
            if (targetType == typeof(bool?))
            {
                return Convert.ToBoolean(value);
            }
            if (targetType == typeof(int?))
            {
                return Convert.ToInt32(value);
            }
            if (targetType == typeof(string))
            {
                return value?.ToString();
            }
            return value;
        }

        /// <summary>
        /// Merges new values into the stored collection. Keys already present are overwritten, and
        /// keys missing from this payload keep their earlier values.
        /// </summary>
        private void UpdateAutofillDataCollection(Dictionary<string, object> data)
        {
            foreach (var key in data.Keys)
            {
                _autofillDataCollection[key] = data[key];
            }
        }

        /// <summary>
        /// Only ParkChirp and Inex payloads, compared case-insensitively, show the success toast.
        /// Payloads from other sources fill fields without a notification.
        /// </summary>
        private void ShowSuccessNotification((string sourceType, object data) info)
        {
            if (info.sourceType.Equals(LocationIncidentWindowViewModel.ParkChirpTabHeader, StringComparison.InvariantCultureIgnoreCase) ||
                info.sourceType.Equals("Inex", StringComparison.InvariantCultureIgnoreCase))
            {
                _wpfNotifications.Success("All applicable fields have been successfully populated.");
            }
        }

        private void SubscribeOnAutofillDataEvent()
        {
            _autofillDataRecievedEvent = _eventAggregator.GetEvent<AutofillDataRecievedEvent>()
                                             .Subscribe(HandleAutofillDataReceived);
        }

        private void UnsubscribeFromAutofillDataEvent()
        {
            _eventAggregator.GetEvent<AutofillDataRecievedEvent>()
                            .Unsubscribe(_autofillDataRecievedEvent);
        }

        /// <summary>
        /// Runs as an event handler, so every exception is logged and swallowed rather than
        /// rethrown to the publisher. The stored collection is updated before the fields are
        /// filled, so the collection keeps the values even if filling a field later throws. In that
        /// case the success notification is not shown.
        /// </summary>
        private void HandleAutofillDataReceived((string sourceType, object data) info)
        {
            try
            {
                var handler = _autofillHandlersRegistry.GetHandler(info.sourceType);
                if (handler == null)
                {
                    _logger.LogWarning("No autofill handler found for source type: {SourceType}", info.sourceType);
                    return;
                }
                var values = handler.GetValues(info.data);
                UpdateAutofillDataCollection(values);
                ProcessAutofilling(values);
                ShowSuccessNotification(info);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error handling autofill data from source {SourceType}.", info.sourceType);
            }
        }

        private void CleanupAutofillStateOnClose()
        {
        }

        #region Call Management

        /// <summary>
        /// True only while a call exists and has no Ended timestamp. This decides between hang-up
        /// and wrap-up in UpdateCallIcon.
        /// </summary>
        private bool IsNotEnded => _call != null && _call.Ended == null;
        public ImageSource CallIcon
        {
            get => _callIcon;
            set
            {
                if (_callIcon != value)
                {
                    _callIcon = value;
                    OnPropertyChanged(nameof(CallIcon));
                }
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the text actually changes.
        /// HandleActiveCallTerminationAsync compares this caption with HangUpButtonCaption to tell
        /// a hang-up from a wrap-up.
        /// </summary>
        public string EndCallCaption
        {
            get => _endCallCaption;
            set
            {
                if (_endCallCaption != value)
                {
                    _endCallCaption = value;
                    OnPropertyChanged(nameof(EndCallCaption));
                }
            }
        }

        public string EndCallTooltip
        {
            get => _endCallTooltip;
            set
            {
                if (_endCallTooltip != value)
                {
                    _endCallTooltip = value;
                    OnPropertyChanged(nameof(EndCallTooltip));
                }
            }
        }

        public CallControlsViewModel CallControlsViewModel => _callControlsViewModel;

        /// <summary>
        /// Computed, not stored, so UpdateCallIcon raises its change notification explicitly
        /// whenever the call state may have changed.
        /// </summary>
        public bool ShowCloseButton => _call == null && _callCenter.AllowIncidentWithoutCall;
        public ImageSource CloseWindowIcon => _closeWindowIcon;

        /// <summary>
        /// Initializes call-related state
        /// </summary>
        private void InitializeCallState()
        {
            // Set up manual call timer if needed
            if (_call?.IsManualCall == true)
            {
                // For manual calls the wrap-up clock starts when the window initializes, and
                // ShowTimers uses this instead of the call's Ended time.
                _call.ManualCallWrapupStarted = _timeProvider.Now.LocalDateTime;
            }
        }

        /// <summary>
        /// Updates the call icon based on the call state
        /// </summary>
        private void UpdateCallIcon()
        {
            // Once Ended is set, all three button properties flip from hang-up to wrap-up
            // together.
            CallIcon = IsNotEnded ? _endCallIcon : _wrapUpIcon;

            EndCallCaption = IsNotEnded ? HangUpButtonCaption : WrapUpButtonCaption;
            EndCallTooltip = IsNotEnded ? HangUpButtonTooltip : WrapUpButtonTooltip;

            OnPropertyChanged(nameof(ShowCloseButton));
        }

        /// <summary>
        /// Handles the termination of an active call
        /// </summary>
        private async Task HandleActiveCallTerminationAsync()
        {
            // Loading stays true after the end-call event is published and is cleared later by
            // OnCallEnded or OnHangupCallFailed.
            Loading = true;
            if (!await CheckCallCenterApiAvailabilityAsync())
            {
                Loading = false;
                PingText = $"Call center API temporary unavailable. Check Internet connection and wait until restore connection.";
                IsPingError = true;
                return;
            }
            // Mark the call as closed by agent if we're hanging up
            if (_call != null && EndCallCaption == HangUpButtonCaption)
            {
                // Records that the agent, not the remote side, ended the call. The caption check
                // keeps a wrap-up press from counting as a hang-up.
                _isCallClosedByAgent = true;
            }
            
            // Disconnect transferring agent if needed
            if (_callControlsViewModel.IsWarmTransferWindowOpened)
            {
                // Any open warm transfer is dropped before the call itself is ended.
                _callControlsViewModel.DisconnectTransferringAgent();
            }
            
            // Publish event to end the call
            _eventAggregator.GetEvent<EndCallEvent>().Publish();
        }
        
        /// <summary>
        /// Checks if the Call Center API is temporarily unavailable
        /// </summary>
        private async Task<bool> CheckCallCenterApiAvailabilityAsync()
        {
            _logger.LogDebug("Checking Call Center API availability.");
            var isApiAvailable = false;

            try
            {
                // When a ping error is already shown, the check waits 5000 ms instead of 10000 ms
                // so the agent gets an answer sooner.
                var apiCheckTimeout = IsPingError ? 5000 : 10000;
                _logger.LogDebug("Using API check timeout: {Timeout} ms", apiCheckTimeout);
                // ConfigureAwait(true) resumes on the UI context, which the caller needs because
                // it sets bound properties such as Loading and PingText right after. Any exception
                // becomes a false result.
                isApiAvailable = await _callService.IsApiAvailableAsync(apiCheckTimeout).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Call center API availability checking failed.");
            }
            return isApiAvailable;
        }

        /// <summary>
        /// Shows timer widgets for tracking call durations
        /// </summary>
        private void ShowTimers()
        {
            // Show queue timer if accepted
            if (_call?.Accepted != null)
            {
                // Time on queue runs from Started to Accepted and is shown frozen (tick false),
                // since that interval is over.
                if (_call?.Started != null)
                {
                    AddTimerWidget(_call.Started.Value, _call.Accepted.Value, TimerKind.OnQueue, _callCenter?.QueueOkSeconds ?? DefaultTimerOkSeconds, _callCenter?.QueueWarningSeconds?? DefaultTimerWarningSeconds, false);
                }
            }
            
            if (_call?.Ended != null)
            {
                if (_call.Accepted != null)
                {
                    // For an ended call, the on-call timer is frozen at Accepted to Ended. For
                    // example, accepted at 10:00:00 and ended at 10:03:20 gives 200 seconds. The
                    // wrap-up timer keeps ticking from the wrap-up start to now.
                    AddTimerWidget(_call.Accepted.Value, _call.Ended.Value,TimerKind.OnCall, _callCenter?.HangUpOkSeconds?? DefaultTimerOkSeconds, _callCenter?.HangUpWarningSeconds?? DefaultTimerWarningSeconds, false);

                    // Manual calls measure wrap-up from ManualCallWrapupStarted, set in
                    // InitializeCallState, instead of the call's Ended time.
                    DateTimeOffset wrapUpStart = _call.IsManualCall ? _call.ManualCallWrapupStarted : _call.Ended.Value;
                    AddTimerWidget(wrapUpStart.LocalDateTime, _timeProvider.Now.LocalDateTime, TimerKind.OnWrapup, _callCenter?.WrapUpOkSeconds ?? DefaultTimerOkSeconds, _callCenter?.WrapUpWarningSeconds?? DefaultTimerWarningSeconds);
                }
            }
            else if (_call?.Accepted != null)
            {
                // For a call still in progress, the on-call timer starts at the seconds already
                // elapsed since acceptance and keeps ticking.
                AddTimerWidget(_call.Accepted.Value, _timeProvider.Now.LocalDateTime, TimerKind.OnCall, _callCenter?.HangUpOkSeconds?? DefaultTimerOkSeconds, _callCenter?.HangUpWarningSeconds?? DefaultTimerWarningSeconds);
            }

            // If we have no call, show a wrapup timer anyway
            if (_call == null)
            {
                // Without a call there is no start time, so the wrap-up timer comes from the
                // overload without start and end times.
                AddTimerWidget(TimerKind.OnWrapup, _callCenter?.WrapUpOkSeconds?? DefaultTimerOkSeconds, _callCenter?.WrapUpWarningSeconds ?? DefaultTimerWarningSeconds);
            }
        }

        /// <summary>
        /// Helper method to add timer widgets
        /// </summary>
        private void AddTimerWidget(TimerKind kind, int okSeconds = DefaultTimerOkSeconds, int warningSeconds = DefaultTimerWarningSeconds)
        {
            // This overload does not check for an existing widget of the same kind, so OnCallEnded
            // can add a wrap-up timer even if one exists. If there is no Application.Current,
            // nothing is added. A TaskCanceledException from the dispatcher during shutdown is
            // ignored.
            try
            {
                // Add timer to UI collection
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Timers.Add(_controlFactory.CreateTimerWidget(kind, okSeconds, warningSeconds));
                });
            }
            catch (TaskCanceledException)
            {
                // Expected exception when the window is closed
            }
        }

        /// <summary>
        /// Helper method to add timer widgets with specific times
        /// </summary>
        private void AddTimerWidget(DateTime start, DateTime end, TimerKind kind, int okSeconds = DefaultTimerOkSeconds, int warningSeconds = DefaultTimerWarningSeconds, bool tick = true)
        {
            // Skip if timer is already present
            if (Timers.Any(t => t.TimerKind == kind))
                return;
            // Both ends are converted to UTC before subtracting, and the fractional seconds are
            // truncated by the int cast.
            int secondsElapsed = (int)(end.ToUniversalTime() - start.ToUniversalTime()).TotalSeconds;
            // Negative spans caused by clock skew are clamped, so a start at 10:00:05 and an end
            // at 10:00:00 give -5 seconds, shown as 0.
            int timeString = secondsElapsed < 0 ? 0 : secondsElapsed;

            // Add timer to UI collection
            Application.Current!.Dispatcher.Invoke(() =>
                {
                    // The widget is created inside the dispatcher call because Timers is a
                    // UI-bound collection. Unlike the other overload, this one uses a non-null
                    // assertion on Application.Current and does not catch TaskCanceledException.
                    Timers.Add(_controlFactory.CreateTimerWidget(kind, okSeconds, warningSeconds, timeString, tick));
                }
            );
        }

        /// <summary>
        /// Helper method to stop a specific timer
        /// </summary>
        private void StopTimer(TimerKind kind)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Only the first widget of the given kind is stopped. If none exists, nothing
                    // happens.
                    var timerWidget = Timers.FirstOrDefault(t => t.TimerKind == kind);
                    var viewModel = timerWidget?.GetViewModel<TimerWidgetViewModel>();
                    viewModel?.StopTimerCommand.Execute(null);
                });
            }
            catch (TaskCanceledException)
            {
                // Expected exception when the window is closed
            }
        }

        /// <summary>
        /// Subscribes to call-related events
        /// </summary>
        private void SubscribeToCallEvents()
        {
            // Removing earlier subscriptions first means that calling this method again does not
            // attach a second handler to each event.
            _logger.LogDebug("Subscribing to call events.");

            // First unsubscribe any existing subscriptions to prevent duplicate handlers
            UnsubscribeFromCallEvents();
            
            _callEnded = _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(OnCallEnded);
            _hangupCallFailedEvent = _eventAggregator.GetEvent<HangupCallFailedEvent>().Subscribe(OnHangupCallFailed);
        }

        /// <summary>
        /// Unsubscribes from call-related events to prevent memory leaks
        /// </summary>
        private void UnsubscribeFromCallEvents()
        {
            _logger.LogDebug("Unsubscribing from call events.");

            // The null checks let this run before anything was subscribed. The tokens are not
            // cleared afterwards.
            if (_callEnded != null)
            {
                _eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(_callEnded);
            }

            if (_hangupCallFailedEvent != null)
            {
                _eventAggregator.GetEvent<HangupCallFailedEvent>().Unsubscribe(_hangupCallFailedEvent);
            }
        }

        /// <summary>
        /// Handles call ended event
        /// </summary>
        private void OnCallEnded(Call call)
        {
            // The call-ended event fires for any call, so events whose SessionId differs from this
            // window's call are ignored. When _call is null, only an event whose SessionId is also
            // null gets through.
            try
            {
                // Only handle OUR call
                if (call.SessionId != _call?.SessionId)
                    return;

                // The on-call timer is stopped before the wrap-up timer is added, so both do not
                // tick at once.
                StopTimer(TimerKind.OnCall);

                // Add wrap-up timer
                AddTimerWidget(TimerKind.OnWrapup, _callCenter?.WrapUpOkSeconds ?? DefaultTimerOkSeconds, _callCenter?.WrapUpWarningSeconds ?? DefaultTimerWarningSeconds);

                Loading = false; // Reset loading state --> to false. We don't have to wait until wrap-up time finishes.

                // Update call state
                if (_call != null)
                {
                    // Copying Ended onto the local call makes IsNotEnded false before
                    // UpdateCallIcon reads it.
                    _call.Ended = call.Ended;
                }

                UpdateCallIcon();

                _analyticsTracker.TrackEvent(AnalyticsEventType.HangUp, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CallEndedEvent handling failed.");
            }
        }

        /// <summary>
        /// Handles hangup failure event
        /// </summary>
        private void OnHangupCallFailed(HangUpResult result)
        {
            // Any result other than the two handled cases keeps the generic message. In every case
            // the error is shown and Loading is cleared so the agent can act again.
            var errorMessage = "Hanging up failed.";
            switch (result)
            {
                case HangUpResult.CannotFindIncomingCall:
                    errorMessage = "Agent's current call not found. Maybe it was already terminated by connection errors. Hanging up was made automatically in application side.";
                    break;
                case HangUpResult.NotMatchingIncomingCall:
                    errorMessage = "Agent's current call is different than in application. Maybe it is a new call picked up during connection problems before terminating the call in the application. Hanging up was made automatically in application side.";
                    break;
            }

            _wpfNotifications.Error(errorMessage);
            Loading = false;
        }

        /// <summary>
        /// Clean up call-related state on close
        /// </summary>
        private void CleanupCallStateOnClose()
        {
            // Clean up wrap-up timer
            StopTimer(TimerKind.OnWrapup);
            // The wrap-up timer is stopped before Timers is cleared, because StopTimer finds the
            // widget inside that collection.
            _call = null;
            Timers.Clear();
        }

        #endregion

        #region Properties

        public string Title
        {
            get { return _title; }
            set
            {
                // The getter returns the stored text with two leading spaces, so assigning Title
                // back to itself adds two more spaces each time.
                _title = "  " + value;
                OnPropertyChanged();
            }
        }

        public bool Loading
        {
            get => _loading;
            set
            {
                // Unlike the call button properties, Loading and Saving raise PropertyChanged on
                // every assignment, even when the value does not change.
                _loading = value;
                OnPropertyChanged();
            }
        }

        public bool Saving
        {
            get => _saving;
            set
            {
                _saving = value;
                OnPropertyChanged();
            }
        }


        public Window View { get; set; }

        private Problem? _selectedProblem;

        private Issue? _selectedIssue;
        private LotIssue? _lotIssue;
        private Lot _lot;
        private Lane _lane;
        private long _categoryType;

        private bool _isProblemsLoaded;

        private const string LocationInfoTabHeader = "Location Info";
        private const string ConfluenceTabHeader = "Confluence";
        private const string ParkonectTabHeader = "Parkonect";
        private const string OcraTabHeader = "Ocra";
        private const string MitteTabHeader = "Mitte";
        /// <summary>
        /// ShowSuccessNotification also compares autofill source types against this header text.
        /// </summary>
        private const string ParkChirpTabHeader = "ParkChirp";
        private const string InexLprTabHeader = "Inex LPR";
        private const string IpParkingTabHeader = "IP Parking";
        private const string HistoryTabHeader = "History";
        private const string DashboardTabHeader = "Dashboard";
        private const string ParkingBaseTabHeader = "Parking Base";
        private const string ParkingBaseIntegrationTabHeader = "Parking Base Reservations";
        private bool _issuesGridVisible;
        
        /// <summary>
        /// Try to prevent Quick Actions double processing (perform after tab change)
        /// </summary>
        private bool _isTabsLoading;
        /// <summary>
        /// Subscription tokens kept so the corresponding events can be unsubscribed later.
        /// </summary>
        private SubscriptionToken _supportCompleted;
        private SubscriptionToken _createTicket;
        private SubscriptionToken _smsSent;

        private IPParkingUserControl _ipParkingUserControl;
        private DashboardUserControl _dashboardUserControl;
        private InexUserControl _inexUserControl;

        #endregion
        private IBrowserUserControl _locationBrowser;

        #region VoiceBot Conference
        
        private const string VoiceBotTabCaption = "Voice Bot";
        private string _voiceBotConferenceId;
        private PowerAutomateControlViewModel? _powerAutomateControlViewModel;
        private SubscriptionToken _powerAutomateSearchRequest;
        private IRevenueControlModel _revenueControlViewModel;
        private TabItem _selectdTabItem;
        #endregion
        #region Ping
        private SubscriptionToken _pingEvent;
        private Duration _duration;
        private bool _isPingError;
        private string _pingText;
        /// <summary>
        /// Messages for the ping area. The API check in HandleActiveCallTerminationAsync sets its
        /// own text rather than using one of these.
        /// </summary>
        private const string NetworkUnavailableMessage = "Your internet connection appears to be too weak. Please check your network.";
        private const string NextParkApiUnavailableMessage = "IxroNor is temporarily unavailable. Please stay connected, we will be back soon.";
        private const string CallCenterApiUnavailableMessage = "CC4ALL service is temporarily unavailable. Please stay connected while we try to re-establish the connection.";
        #endregion
        #region Issue Components
        private NotesFiledUserControl _notesFiledControl;
        #endregion
    }
}
