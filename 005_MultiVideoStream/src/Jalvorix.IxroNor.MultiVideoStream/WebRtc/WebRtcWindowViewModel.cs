using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Prism.Events;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc.Services;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// Joins a <see cref="IWebRtcManager"/> to the signalling events for one lane: registers the agent as a participant,
/// accepts the lane's incoming call (peer connection first, so the offer that follows finds it), follows the call to
/// its end, and on shutdown ends the call and unregisters. The lane's and the local webcam's frames are drawn into
/// bitmaps.
/// </summary>
public class WebRtcWindowViewModel : ViewModelBase, IAsyncDisposable
{
    private readonly WebRtcSessionSettings _sessionSettings;
    private readonly ILogger<WebRtcWindowViewModel> _logger;
    private readonly IWpfNotificationsService _notificationsService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IWebRtcManager _webRtcManager;

    private SubscriptionToken? _incomingCallToken;
    private SubscriptionToken? _callRejectedToken;
    private SubscriptionToken? _callEndedToken;
    private SubscriptionToken? _callErrorToken;

    private string? _callId;
    private CallState _currentState = CallState.Idle;
    private bool _isShutDown;
    private bool _disposed;
    private bool _isLocalVideoAvailable;
    private WriteableBitmap? _remoteVideo;
    private WriteableBitmap? _localVideo;

    public WebRtcWindowViewModel(
        WebRtcSessionSettings sessionSettings,
        ILogger<WebRtcWindowViewModel> logger,
        IWpfNotificationsService notificationsService,
        IEventAggregator eventAggregator,
        IWebRtcManager webRtcManager)
    {
        _sessionSettings = sessionSettings;
        _logger = logger;
        _notificationsService = notificationsService;
        _eventAggregator = eventAggregator;
        _webRtcManager = webRtcManager;
    }

    public CallState CurrentState
    {
        get => _currentState;
        private set
        {
            if (_currentState != value)
            {
                _logger.LogInformation("WebRTC call state {OldState} -> {NewState}", _currentState, value);
                _currentState = value;
                OnPropertyChanged(nameof(CurrentState));
            }
        }
    }

    public ImageSource? RemoteVideo => _remoteVideo;

    public ImageSource? LocalVideo => _localVideo;

    public bool IsLocalVideoAvailable
    {
        get => _isLocalVideoAvailable;
        private set
        {
            if (_isLocalVideoAvailable != value)
            {
                _isLocalVideoAvailable = value;
                OnPropertyChanged(nameof(IsLocalVideoAvailable));
            }
        }
    }

    public Task InitializeAsync()
    {
        try
        {
            _webRtcManager.OnRemoteVideoFrameReady += OnRemoteVideoFrameReady;
            _webRtcManager.OnLocalVideoFrameReady += OnLocalVideoFrameReady;
            _webRtcManager.OnConnectionStateChanged += OnConnectionStateChanged;
            _webRtcManager.IsVideoDeviceAvailableChanged += OnVideoDeviceAvailableChanged;
            _webRtcManager.Initialize(_sessionSettings.ServerConfig, _sessionSettings.VideoStreamDirection);

            _incomingCallToken = _eventAggregator.GetEvent<IncomingCallEvent>().Subscribe(payload => { _ = AcceptIncomingCallAsync(payload); });
            _callRejectedToken = _eventAggregator.GetEvent<CallRejectedEvent>().Subscribe(payload => EndCall(payload.CallId, CallState.Rejected));
            _callEndedToken = _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(payload => EndCall(payload.CallId, CallState.Ended));
            _callErrorToken = _eventAggregator.GetEvent<CallErrorEvent>().Subscribe(OnCallError);

            _logger.LogInformation("Registering WebRTC participant {ParticipantId} for lane {LaneId}", _sessionSettings.ParticipantId, _sessionSettings.LaneId);
            _eventAggregator.GetEvent<RequestRegisterWebRtcParticipantEvent>().Publish(new RequestRegisterWebRtcParticipantPayload
            {
                ParticipantId = _sessionSettings.ParticipantId
            });
            CurrentState = CallState.WaitingForCall;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Initializing WebRTC session failed.");
            CurrentState = CallState.Failed;
        }

        return Task.CompletedTask;
    }

    public async Task ShutdownAsync()
    {
        if (_isShutDown)
            return;

        _isShutDown = true;
        Unsubscribe();

        var callId = _callId;
        _callId = null;
        if (callId is not null)
        {
            _eventAggregator.GetEvent<RequestEndCallEvent>().Publish(new RequestEndCallPayload { CallId = callId });
        }

        _eventAggregator.GetEvent<RequestUnregisterParticipantEvent>().Publish();

        try
        {
            await _webRtcManager.ClosePeerConnectionAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Closing WebRTC peer connection failed.");
        }

        if (CurrentState != CallState.Failed)
        {
            CurrentState = CallState.Ended;
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
            return;

        _disposed = true;
        await ShutdownAsync();

        _webRtcManager.OnRemoteVideoFrameReady -= OnRemoteVideoFrameReady;
        _webRtcManager.OnLocalVideoFrameReady -= OnLocalVideoFrameReady;
        _webRtcManager.OnConnectionStateChanged -= OnConnectionStateChanged;
        _webRtcManager.IsVideoDeviceAvailableChanged -= OnVideoDeviceAvailableChanged;
        await _webRtcManager.DisposeAsync();

        Dispose();
    }

    private async Task AcceptIncomingCallAsync(IncomingCallPayload payload)
    {
        if (_isShutDown || _callId is not null)
        {
            _logger.LogWarning("Ignoring incoming WebRTC call {CallId}: another call is in progress or the session is closing.", payload.CallId);
            return;
        }

        _logger.LogInformation("Accepting incoming WebRTC call {CallId} from {CallerId}", payload.CallId, payload.CallerId);
        _callId = payload.CallId;
        CurrentState = CallState.Connecting;
        try
        {
            await _webRtcManager.PrepareForIncomingCallAsync(payload.CallId);
            _eventAggregator.GetEvent<RequestAcceptCallEvent>().Publish(new RequestAcceptCallPayload { CallId = payload.CallId });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Preparing for WebRTC call {CallId} failed; rejecting it.", payload.CallId);
            _callId = null;
            CurrentState = CallState.Failed;
            _eventAggregator.GetEvent<RequestRejectCallEvent>().Publish(new RequestRejectCallPayload { CallId = payload.CallId });
            _notificationsService.Error("Failed to start video call.");
        }
    }

    private void EndCall(string callId, CallState state)
    {
        if (_callId is null || callId != _callId)
            return;

        _logger.LogInformation("WebRTC call {CallId} is over ({State}).", callId, state);
        _callId = null;
        CurrentState = state;
        _ = ClosePeerConnectionAsync();
    }

    private void OnCallError(CallErrorPayload payload)
    {
        _logger.LogError("WebRTC call error: {Message}", payload.Message);
        _callId = null;
        CurrentState = CallState.Failed;
        _ = ClosePeerConnectionAsync();
        _notificationsService.Error(payload.Message);
    }

    private async Task ClosePeerConnectionAsync()
    {
        try
        {
            await _webRtcManager.ClosePeerConnectionAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Closing WebRTC peer connection failed.");
        }
    }

    private void OnConnectionStateChanged(object? sender, ConnectionStateChangedEventArgs e)
    {
        if (e.State == RTCPeerConnectionState.connected && _callId is not null)
        {
            CurrentState = CallState.Connected;
        }
    }

    private void OnVideoDeviceAvailableChanged(object? sender, bool isAvailable)
    {
        IsLocalVideoAvailable = isAvailable;
    }

    private void OnRemoteVideoFrameReady(object? sender, VideoFrameEventArgs e)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            _remoteVideo = DrawFrame(_remoteVideo, e);
            OnPropertyChanged(nameof(RemoteVideo));
        });
    }

    private void OnLocalVideoFrameReady(object? sender, VideoFrameEventArgs e)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            _localVideo = DrawFrame(_localVideo, e);
            OnPropertyChanged(nameof(LocalVideo));
        });
    }

    private static WriteableBitmap DrawFrame(WriteableBitmap? bitmap, VideoFrameEventArgs frame)
    {
        var format = frame.PixelFormat switch
        {
            VideoPixelFormatsEnum.Bgra => PixelFormats.Bgra32,
            VideoPixelFormatsEnum.Rgb => PixelFormats.Rgb24,
            _ => PixelFormats.Bgr24
        };

        if (bitmap is null || bitmap.PixelWidth != frame.Width || bitmap.PixelHeight != frame.Height || bitmap.Format != format)
        {
            bitmap = new WriteableBitmap(frame.Width, frame.Height, 96, 96, format, null);
        }

        bitmap.WritePixels(new Int32Rect(0, 0, frame.Width, frame.Height), frame.Sample, frame.Stride, 0);
        return bitmap;
    }

    private void Unsubscribe()
    {
        if (_incomingCallToken is not null)
            _eventAggregator.GetEvent<IncomingCallEvent>().Unsubscribe(_incomingCallToken);
        if (_callRejectedToken is not null)
            _eventAggregator.GetEvent<CallRejectedEvent>().Unsubscribe(_callRejectedToken);
        if (_callEndedToken is not null)
            _eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(_callEndedToken);
        if (_callErrorToken is not null)
            _eventAggregator.GetEvent<CallErrorEvent>().Unsubscribe(_callErrorToken);
    }
}
