/*
 * Holds the state behind a notes field that also has a gate vend button and an alert toggle. Typed
 * notes are copied into the shared Field's Value, and IsValid checks them when the field is
 * required. The constructor subscribes to the gate-vended and call-ended events. A vend result
 * sets Vend and shows a success or error notification, while the end of a call disables the vend
 * button for good. The VendGate command publishes a vend request and, when the timeout is enabled,
 * first starts a five-second one-shot timer that keeps the button disabled until it fires. Dispose
 * drops both subscriptions and any running timer.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public class NotesFieldControlViewModel : ViewModelBase, IDisposable
{
    private readonly IEventAggregator _eventAggregator;

    private readonly ILogger _logger;

    private readonly IWpfNotificationsService _notificationsService;

    /// <summary>
    /// Replaced on each timed vend, and set to null when it fires or on Dispose.
    /// </summary>
    private System.Timers.Timer _vendTimeoutTimer;
    private bool _vend, _isVendAllowed, _isVendTimeoutEnabled, _isAlertEnabled, _alert;
    public string _vendText = "Non vended";

    private string _alertText = "NO";

    private string _notes;

    private bool _isCallEnded;
    private bool _vendTimeoutInProgress;

    public Field Field { get; set; } = new Field();

    public bool Vend
    {
        get => _vend;
        set
        {
            _vend = value;
            // Any result overwrites VendText, including the "Vend gate not allowed" text set by
            // IsVendAllowed.
            VendText = value ? "Vended" : "Non vended";

            OnPropertyChanged(nameof(Vend));
        }
    }

    public bool IsVendAllowed
    {
        get => _isVendAllowed;
        set
        {
            _isVendAllowed = value;

            // Only false changes the text; setting true keeps whatever text was shown before.
            if (!value)
            {
                VendText = "Vend gate not allowed";
            }

            OnPropertyChanged(nameof(IsVendAllowed));
        }
    }

    public bool IsVendTimeoutEnabled
    {
        get => _isVendTimeoutEnabled;
        set
        {
            _isVendTimeoutEnabled = value;

            OnPropertyChanged(nameof(IsVendTimeoutEnabled));
        }
    }

    public string VendText
    {
        get => _vendText;
        set
        {
            _vendText = value;
            OnPropertyChanged(nameof(VendText));
        }
    }

    public bool IsAlertEnabled
    {
        get => _isAlertEnabled;
        set
        {
            _isAlertEnabled = !value;
            Alert = value;

            OnPropertyChanged(nameof(IsAlertEnabled));
        }
    }

    public string AlertText
    {
        get => _alertText;
        set
        {
            // Stored upper-cased, so the "yes" and "no" written by Alert show as "YES" and "NO";
            // ToUpper throws on a null value.
            _alertText = value.ToUpper();

            OnPropertyChanged(nameof(AlertText));
        }
    }

    public bool? Alert
    {
        get => _alert;
        set
        {
            // A null value counts as false, so AlertText becomes "NO".
            _alert = value.GetValueOrDefault();
            AlertText = _alert ? "yes" : "no";

            OnPropertyChanged(nameof(Alert));
        }
    }

    public string Notes
    {
        get => _notes;
        set
        {
            _notes = value;
            // Keeps Field.Value equal to the notes, so the Field carries what was typed.
            Field.Value = _notes;

            OnPropertyChanged(nameof(Notes));
        }
    }

    public bool IsCallEnded
    {
        get => _isCallEnded;
        set
        {
            _isCallEnded = value;
            OnPropertyChanged(nameof(IsCallEnded));
            // IsVendButtonEnabled is computed, so its change is raised with each of its inputs.
            OnPropertyChanged(nameof(IsVendButtonEnabled));
        }
    }

    public bool VendTimeoutInProgress
    {
        get => _vendTimeoutInProgress;
        set
        {
            _vendTimeoutInProgress = value;
            // When the wait ends, the text falls back to the last vend result held in _vend.
            VendText = value ? "Vending..." : (_vend ? "Vended" : "Non vended");

            OnPropertyChanged(nameof(VendTimeoutInProgress));
            OnPropertyChanged(nameof(IsVendButtonEnabled));
        }
    }

    /// <summary>
    /// Example: once the call has ended this stays false, even after a vend timeout finishes.
    /// </summary>
    public bool IsVendButtonEnabled => !_isCallEnded && !_vendTimeoutInProgress;

    public NotesFieldControlViewModel(IEventAggregator eventAggregator, ILogger logger, IWpfNotificationsService notificationsService)
    {
        _eventAggregator = eventAggregator;
        _logger = logger;
        _notificationsService = notificationsService;

        _eventAggregator.GetEvent<GateVendedEvent>().Subscribe(GateVendedHandler);
        _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(OnCallEndedEvent);
    }

    private void GateVendedHandler(bool isSucceeded)
    {
        _logger.LogInformation($"Vend gate state changed to {isSucceeded}.");

        if (isSucceeded)
        {
            Vend = true;
            _notificationsService.Success("Gate vended.");
        }
        else
        {
            Vend = false;
            _notificationsService.Error("Failed to vend gate.");
        }
    }

    private void OnCallEndedEvent(Call call)
    {
        IsCallEnded = true;
    }

    private void StartVendTimeoutTimer()
    {
        // Set before any earlier timer is replaced, so the button is disabled at once and a second
        // timed vend restarts the full five seconds.
        VendTimeoutInProgress = true;
        _vendTimeoutTimer?.Stop();
        _vendTimeoutTimer?.Dispose();

        _vendTimeoutTimer = new System.Timers.Timer(5000);
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the bound property is
        // changed through the UI dispatcher.
        _vendTimeoutTimer.Elapsed += (s, e) =>
        {
            _vendTimeoutTimer?.Stop();
            _vendTimeoutTimer?.Dispose();
            _vendTimeoutTimer = null;

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                VendTimeoutInProgress = false;
            });
        };

        // One-shot: without this the timer would fire every five seconds.
        _vendTimeoutTimer.AutoReset = false;
        _vendTimeoutTimer.Start();
    }

    public System.Windows.Input.ICommand VendGate
    {
        get
        {
            // A new command is built on every read; its CanExecute follows IsVendButtonEnabled.
            return new ErrorHandlingDelegateCommand(() =>
            {
                // The timer starts before the request is published, so the button is already
                // disabled while the vend is in flight.
                if (IsVendTimeoutEnabled)
                {
                    StartVendTimeoutTimer();
                }

                _eventAggregator.GetEvent<VendGateEvent>().Publish();
            }, () => IsVendButtonEnabled);
        }
    }

    /// <summary>
    /// Returns true when the field is not required or the notes hold non-whitespace text; otherwise
    /// sets the error state and returns false. A passing check does not clear an earlier error.
    /// </summary>
    public bool IsValid()
    {
        if (!Field.IsRequired)
        {
            return true;
        }

        if (!string.IsNullOrWhiteSpace(Notes))
        {
            return true;
        }

        IsError = true;
        ErrorMessage = "Field is required";

        return false;
    }


    public void Dispose()
    {
        // Removes the same handlers that the constructor subscribed.
        _eventAggregator.GetEvent<GateVendedEvent>().Unsubscribe(GateVendedHandler);
        _eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(OnCallEndedEvent);

        _vendTimeoutTimer?.Stop();
        _vendTimeoutTimer?.Dispose();
        _vendTimeoutTimer = null;
    }
}
