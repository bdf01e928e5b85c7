namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// One WebRTC peer connection with a lane device: SDP offer/answer and ICE over the signalling events.
/// </summary>
public interface IWebRtcManager : IAsyncDisposable
{
    event EventHandler<VideoFrameEventArgs>? OnLocalVideoFrameReady;

    event EventHandler<VideoFrameEventArgs>? OnRemoteVideoFrameReady;

    event EventHandler<ConnectionStateChangedEventArgs>? OnConnectionStateChanged;

    event EventHandler<bool>? IsVideoDeviceAvailableChanged;

    void Initialize(WebRtcServerConfig serverConfig, VideoStreamDirection? videoStreamDirection);

    Task PrepareForIncomingCallAsync(string callId);

    Task PrepareAndSendOfferAsync(string callId);

    Task ClosePeerConnectionAsync();
}
