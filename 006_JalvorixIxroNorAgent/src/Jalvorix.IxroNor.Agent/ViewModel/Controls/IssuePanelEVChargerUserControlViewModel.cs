/*
 * Backs an EV charger panel whose commands publish start, stop, maintenance-mode and soft-reset
 * requests through the Prism event aggregator. The four result events subscribed in the
 * constructor come back as success or error notifications. Start and stop share one port-selection
 * menu: the open command records the chosen action in two flags and opens the menu, and the apply
 * command publishes the matching request and then closes it. Assigning Station refreshes Ports,
 * picks the first port and loads the maintenance flag. Dispose removes the four subscriptions the
 * constructor adds.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using System.Linq;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{

    public class IssuePanelEVChargerUserControlViewModel : ViewModelBase, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<IssuePanelEVChargerUserControlViewModel> _logger;
        private readonly IWpfNotificationsService _notificationsService;

        public IssuePanelEVChargerUserControlViewModel(
            IEventAggregator eventAggregator,
            ILogger<IssuePanelEVChargerUserControlViewModel> logger,
            IWpfNotificationsService notificationsService
        )
        {
            _eventAggregator = eventAggregator;
            _logger = logger;
            _notificationsService = notificationsService;

            // Each result handler is tied to one result event here. Dispose unsubscribes the same
            // method groups, so renaming or replacing a handler needs both places changed.
            _eventAggregator.GetEvent<StartChargingResultEvent>().Subscribe(StartChargingResultHandler);
            _eventAggregator.GetEvent<StopChargingResultEvent>().Subscribe(StopChargingResultHandler);
            _eventAggregator.GetEvent<SetMaintenanceModeResultEvent>().Subscribe(SetMaintenanceModeResultHandler);
            _eventAggregator.GetEvent<SoftResetResultEvent>().Subscribe(ResetResultHandler);
        }

        /// <summary>
        /// On success this shows a success notification and returns. On failure the raw error goes
        /// only to the log, and the user sees a generic message.
        /// </summary>
        private void StartChargingResultHandler((bool isSuccess, string? error) result)
        {
            if (result.isSuccess)
            {
                _notificationsService.Success("Charging session has been initiated successfully.");
                return;
            }

            _logger.LogError($"Start charging failed: {result.error}.");

            _notificationsService.Error("An error occurred while processing your request. Please try again later.");
        }

        private void ResetResultHandler((bool isSuccess, string? error) result)
        {
            if (result.isSuccess)
            {
                _notificationsService.Success("Station has been reseted successfully.");
                return;
            }

            _logger.LogError($"Station reseting failed: {result.error}.");

            _notificationsService.Error("An error occurred while processing your request. Please try again later.");
        }

        private void StopChargingResultHandler((bool isSuccess, string? error) result)
        {
            if (result.isSuccess)
            {
                _notificationsService.Success("Charging session has been stopped successfully.");
                return;
            }

            _logger.LogError($"Stop charging failed: {result.error}.");

            _notificationsService.Error("An error occurred while processing your request. Please try again later.");
        }

        /// <summary>
        /// The result tuple carries the requested state, so the success text follows newState; for
        /// example, newState true gives the enabled message. Unlike the other handlers, this one
        /// appends the error text to the user-facing message and logs nothing.
        /// </summary>
        private void SetMaintenanceModeResultHandler((bool isSuccess, string? error, bool newState) result)
        {
            if (result.isSuccess)
            {
                var message = result.newState
                    ? "Maintenance Mode has been enabled successfully."
                    : "Maintenance Mode has been disabled successfully.";

                _notificationsService.Success(message);
                return;
            }

            _notificationsService.Error("An error occurred while processing your request. Please try again later.\n\nError: " + result.error + ".");

            // Failure inverts IsMaintenanceMode instead of assigning it from newState. The value
            // shown afterwards is therefore the opposite of whatever it held when the failure
            // arrived.
            IsMaintenanceMode = !IsMaintenanceMode;
        }

        /// <summary>
        /// These record which action the shared charging menu was opened for. After either open
        /// command exactly one is true, and closing the menu clears both.
        /// </summary>
        private bool _startChargingSelected = false;
        private bool _stopChargingSelected = false;

        private bool _isStartChargingControlEnabled = false;
        public bool IsStartChargingControlEnabled
        {
            get => _isStartChargingControlEnabled;
            set
            {
                _isStartChargingControlEnabled = value;
                OnPropertyChanged(nameof(IsStartChargingControlEnabled));
                // IsChargingControlsEnabled is computed from both enable flags, so each setter
                // must also raise its change; otherwise a binding on it would keep a stale value.
                OnPropertyChanged(nameof(IsChargingControlsEnabled));
            }
        }

        private bool _isStopChargingControlEnabled = false;
        public bool IsStopChargingControlEnabled
        {
            get => _isStopChargingControlEnabled;
            set
            {
                _isStopChargingControlEnabled = value;
                OnPropertyChanged(nameof(IsStopChargingControlEnabled));
                OnPropertyChanged(nameof(IsChargingControlsEnabled));
            }
        }

        private bool _isResetControlEnabled = false;
        public bool IsResetControlEnabled
        {
            get => _isResetControlEnabled;
            set
            {
                _isResetControlEnabled = value;
                OnPropertyChanged(nameof(IsResetControlEnabled));
            }
        }

        /// <summary>
        /// True when at least one of start or stop is enabled; for example, start false and stop
        /// true gives true.
        /// </summary>
        public bool IsChargingControlsEnabled => IsStartChargingControlEnabled || IsStopChargingControlEnabled;

        private bool _isMaintenanceModeControlEnabled = false;
        public bool IsMaintenanceModeControlEnabled
        {
            get => _isMaintenanceModeControlEnabled;
            set
            {
                _isMaintenanceModeControlEnabled = value;
                OnPropertyChanged(nameof(IsMaintenanceModeControlEnabled));
            }
        }

        private bool _isMaintenanceMode = false;
        public bool IsMaintenanceMode
        {
            get => _isMaintenanceMode;
            set
            {
                _isMaintenanceMode = value;
                OnPropertyChanged(nameof(IsMaintenanceMode));
                // MaintenanceModeText reads the same field, so its notification is raised here to
                // keep the On/Off label in step.
                OnPropertyChanged(nameof(MaintenanceModeText));
            }
        }

        public string MaintenanceModeText => _isMaintenanceMode ? "On" : "Off";

        private bool _isChargingMenuOpened = false;
        public bool IsChargingMenuOpened
        {
            get => _isChargingMenuOpened;
            set
            {
                _isChargingMenuOpened = value;

                // Closing the menu clears both action flags, so an apply without reopening the
                // menu publishes nothing.
                if (!_isChargingMenuOpened)
                {
                    _startChargingSelected = false;
                    _stopChargingSelected = false;
                }

                OnPropertyChanged(nameof(IsChargingMenuOpened));
            }
        }

        private string _activeChargingTitle;
        public string ActiveChargingTitle
        {
            get => _activeChargingTitle;
            set
            {
                _activeChargingTitle = value;
                OnPropertyChanged(nameof(ActiveChargingTitle));
            }
        }

        private string _applyChargingCommandText;
        public string ApplyChargingCommandText
        {
            get => _applyChargingCommandText;
            set
            {
                _applyChargingCommandText = value;
                OnPropertyChanged(nameof(ApplyChargingCommandText));
            }
        }

        private Station _station;
        public Station Station
        {
            get => _station;
            set
            {
                _station = value;

                OnPropertyChanged(nameof(Station));
                OnPropertyChanged(nameof(Ports));

                // This runs after Ports is notified. A null station gives an empty list, so
                // SelectedPort becomes null.
                SelectedPort = Ports?.FirstOrDefault();

                // A missing station or missing settings count as maintenance off.
                IsMaintenanceMode = _station?.Settings?.MaintenanceMode ?? false;
            }
        }
        /// <summary>
        /// With no station set this returns a new empty list rather than null, so bindings and
        /// FirstOrDefault never see null.
        /// </summary>
        public List<Port> Ports => _station?.Ports ?? new List<Port>();

        private Port? _selectedPort;
        public Port? SelectedPort
        {
            get => _selectedPort;
            set
            {
                _selectedPort = value;
                OnPropertyChanged(nameof(SelectedPort));
            }
        }

        /// <summary>
        /// This only prepares the menu; no request is published until ApplyChargingMenuCommand
        /// runs.
        /// </summary>
        public ICommand CmdStartCharging => new ErrorHandlingDelegateCommand(() =>
        {
            _startChargingSelected = true;
            _stopChargingSelected = false;

            ActiveChargingTitle = "Select port to Start Charging";
            ApplyChargingCommandText = "Start Charging";

            IsChargingMenuOpened = true;
        });

        public ICommand CmdStopCharging => new ErrorHandlingDelegateCommand(() =>
        {
            _stopChargingSelected = true;
            _startChargingSelected = false;

            ActiveChargingTitle = "Select port to Stop Charging";
            ApplyChargingCommandText = "Stop Charging";

            IsChargingMenuOpened = true;
        });

        /// <summary>
        /// The command parameter is cast directly to bool, so the view must pass a boolean. The
        /// result comes back through SetMaintenanceModeResultHandler.
        /// </summary>
        public ICommand CmdMaintenanceMode => new ErrorHandlingDelegateCommand<object>((enabled) =>
        {
            _eventAggregator.GetEvent<SetMaintenanceModeEvent>().Publish((bool)enabled);
        });

        public ICommand CmdReset => new ErrorHandlingDelegateCommand(() =>
        {
            _eventAggregator.GetEvent<SoftResetEvent>().Publish();
        });

        public ICommand CloseChargingMenuCommand => new ErrorHandlingDelegateCommand(() =>
        {
            IsChargingMenuOpened = false;
        });

        /// <summary>
        /// Both flags are checked independently, but the open commands set them exclusively, so at
        /// most one request is published. Executing the close command afterwards resets both flags.
        /// </summary>
        public ICommand ApplyChargingMenuCommand => new ErrorHandlingDelegateCommand(() =>
        {
            if (_startChargingSelected)
            {
                _eventAggregator.GetEvent<StartChargingEvent>().Publish();
            }

            if (_stopChargingSelected)
            {
                _eventAggregator.GetEvent<StopChargingEvent>().Publish();
            }

            CloseChargingMenuCommand.Execute(null);
        });

        /// <summary>
        /// Removes the same four subscriptions the constructor makes, so the handlers no longer run
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<SetMaintenanceModeResultEvent>().Unsubscribe(SetMaintenanceModeResultHandler);

            _eventAggregator.GetEvent<StartChargingResultEvent>().Unsubscribe(StartChargingResultHandler);

            _eventAggregator.GetEvent<StopChargingResultEvent>().Unsubscribe(StopChargingResultHandler);

            _eventAggregator.GetEvent<SoftResetResultEvent>().Unsubscribe(ResetResultHandler);
        }

    }
}
