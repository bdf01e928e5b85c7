/*
 * Runs one WebRTC video call at a time on top of SIPSorcery. It uses a Prism event aggregator for
 * signaling, taking in offers, answers and ICE candidates and publishing the local answer, offer
 * and candidates back out. Initialize must run first because connection setup reads the stored
 * server config. PrepareForIncomingCallAsync or PrepareAndSendOfferAsync then records the call id
 * and builds a fresh peer connection, wiring the webcam endpoint, FFmpeg encoder and connection
 * events. Incoming video is watched for RTP sequence gaps, which lead to delayed, throttled
 * picture-loss requests for a new key frame. Decoded and local frames are raised as events, and
 * ClosePeerConnectionAsync or DisposeAsync tears everything down.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorceryMedia.Abstractions;
using SIPSorceryMedia.FFmpeg;
using SIPSorceryMedia.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc.Services
{
    /// <summary>
    /// Keeps a single current call; the call id, connection, endpoint, encoder and RTP tracking
    /// state are all replaced on each new peer connection.
    /// </summary>
    public class WebRtcManager : IWebRtcManager, IAsyncDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<WebRtcManager> _logger;
        /// <summary>
        /// Null until CreatePeerConnectionAsync succeeds and again after ClosePeerConnectionAsync;
        /// every signaling handler checks it before use.
        /// </summary>
        private RTCPeerConnection _peerConnection;
        /// <summary>
        /// Incoming signaling payloads whose CallId differs from this value are ignored, so it has
        /// to be set before the matching offer, answer or candidates arrive.
        /// </summary>
        private string? _currentCallId;
        private WindowsVideoEndPoint _videoEndPoint;

        // Subscription tokens for clean unsubscription
        private readonly SubscriptionToken _receiveOfferToken;
        private readonly SubscriptionToken _receiveIceCandidateToken;
        private readonly SubscriptionToken _receiveAnswerToken;

        /// <summary>
        /// Makes DisposeAsync idempotent.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Reset per connection so the first received video frame of each call triggers one key
        /// frame request.
        /// </summary>
        private bool _firstFrameReceived = false;

        /// <summary>
        /// Minimum gap between two PLIs actually sent; a request within 250 ms of the last sent one
        /// is dropped.
        /// </summary>
        private const int PLI_INTERVAL_MS = 250;
        /// <summary>
        /// How long a detected sequence gap may stay open, waiting for reordered packets, before a
        /// PLI is scheduled to fire.
        /// </summary>
        private const int PLI_DELAY_MS = 250;
        /// <summary>
        /// Highest video RTP sequence number seen so far, held as int so that -1 can mean that no
        /// packet has arrived yet on this connection.
        /// </summary>
        private int _lastVideoSeqNum = -1;
        /// <summary>
        /// Non-null only while a delayed PLI is pending, which allows at most one pending request
        /// at a time.
        /// </summary>
        private CancellationTokenSource _pliCts;
        /// <summary>
        /// Starts at MinValue so the first PLI is never throttled.
        /// </summary>
        private DateTime _lastPliRequestTime = DateTime.MinValue;

        /// <summary>
        /// Chooses the local track direction: OneWay gives a receive-only track, any other value
        /// gives send and receive.
        /// </summary>
        private VideoStreamDirection _videoStreamDirection;
        private WebRtcServerConfig _serverConfig;

        private FFmpegVideoEncoder _videoEncoder;
        /// <summary>
        /// Set only when a capture device exists and initializes; it gates the local preview hookup
        /// and camera start.
        /// </summary>
        private bool _isVideoDeviceAvailable;

        public event EventHandler<VideoFrameEventArgs>? OnLocalVideoFrameReady;
        public event EventHandler<VideoFrameEventArgs>? OnRemoteVideoFrameReady;
        public event EventHandler<ConnectionStateChangedEventArgs>? OnConnectionStateChanged;
        public event EventHandler<bool>? IsVideoDeviceAvailableChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebRtcManager"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator for signaling communication.</param>
        public WebRtcManager(IEventAggregator eventAggregator, ILogger<WebRtcManager> logger)
        {
            _eventAggregator = eventAggregator;
            _logger = logger;

            // Handlers are attached at construction, before any peer connection exists, so each
            // one checks the connection and call id itself; the tokens are released in
            // DisposeAsync. Prism's Subscribe takes a synchronous action, so the offer handler
            // starts HandleOfferAsync and discards the returned task.
            _logger.LogInformation("WebRtcManager created. Subscribing to signaling events.");

            // Subscribe to ICE candidates and the final answer as usual.
            _receiveIceCandidateToken = _eventAggregator.GetEvent<ReceiveIceCandidateEvent>().Subscribe(HandleIceCandidate);
            _receiveAnswerToken = _eventAggregator.GetEvent<ReceiveAnswerEvent>().Subscribe(HandleAnswer);

            // Always subscribe to receive an offer.
            _receiveOfferToken = _eventAggregator.GetEvent<ReceiveOfferEvent>().Subscribe((payload) => { _ = HandleOfferAsync(payload); });
        }

        /// <summary>
        /// A null direction becomes the enum's default (zero) value. No connection is built here;
        /// the config is only read later by CreatePeerConnectionAsync.
        /// </summary>
        public void Initialize(WebRtcServerConfig serverConfig, VideoStreamDirection? videoStreamDirection)
        {
            _videoStreamDirection = videoStreamDirection.GetValueOrDefault();
            _serverConfig = serverConfig;

            _logger.LogInformation("Initializing WebRtcManager and its dependencies...");
        }

        /// <inheritdoc/>
        public Task PrepareForIncomingCallAsync(string callId)
        {
            // Callee path: the call id is stored before the connection is built, so the offer that
            // follows passes the call id check in HandleOfferAsync.
            _logger.LogInformation("Preparing for incoming call {CallId}. Creating peer connection.", callId);
            _currentCallId = callId;
            return CreatePeerConnectionAsync();
        }

        /// <summary>
        /// Callee side of negotiation: applies the remote offer and, if the connection then holds a
        /// remote offer, answers it.
        /// </summary>
        public async Task HandleOfferAsync(WebRtcSdpPayload payload)
        {
            // A null _currentCallId, meaning no call has been prepared, rejects any offer whose
            // CallId is non-null.
            if (payload == null || payload.CallId != _currentCallId)
            {
                _logger.LogWarning("Received offer for an invalid or mismatched call. Current CallId: {CurrentCallId}, Received CallId: {ReceivedCallId}. Ignoring.", _currentCallId, payload?.CallId);
                return;
            }

            if (_peerConnection == null)
            {
                _logger.LogError("Cannot handle offer for call {CallId} because PeerConnection is null.", payload.CallId);
                return;
            }

            _logger.LogInformation("WebRTC: Handling received Offer for CallId {CallId} from {SenderId}", payload.CallId, payload.SenderId);
            var offer = new RTCSessionDescriptionInit { type = RTCSdpType.offer, sdp = payload.Sdp };
            // setRemoteDescription returns a status rather than throwing, so failure is only
            // logged and no answer is produced.
            var result = _peerConnection.setRemoteDescription(offer);

            if (result != SetDescriptionResultEnum.OK)
            {
                _logger.LogError("Failed to set remote description (offer) for call {CallId}. Result: {Result}", payload.CallId, result);
                return;
            }

            // The answer is created only in have_remote_offer, the one state where a local answer
            // is valid.
            if (_peerConnection.signalingState == RTCSignalingState.have_remote_offer)
            {
                await CreateAndSendAnswerAsync();
            }
        }

        /// <summary>
        /// Builds the local answer, optionally caps the remote bitrate, applies it locally and then
        /// publishes it; any exception is logged and not rethrown, so no answer is sent.
        /// </summary>
        private async Task CreateAndSendAnswerAsync()
        {
            try
            {
                _logger.LogInformation("Creating answer for call {CallId}.", _currentCallId);
                // Runs only after setRemoteDescription succeeded in HandleOfferAsync, so the
                // answer is based on the remote offer.
                var answer = _peerConnection.createAnswer(null);

                // Inject b=AS:4000 into the Answer SDP to limit maximum bitrate from remote peer
                if (answer.sdp != null && answer.sdp.Contains("m=video") && !answer.sdp.Contains("b=AS:"))
                {
                    // Splitting on all three line-ending forms and rejoining with CRLF normalizes
                    // every line break in the SDP to CRLF.
                    var lines = answer.sdp.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToList();
                    // Only the first video media section is changed; the b= line inserted directly
                    // after its m= line belongs to that section, so audio and any other sections
                    // are untouched.
                    int videoLine = lines.FindIndex(l => l.StartsWith("m=video"));
                    if (videoLine != -1)
                    {
                        lines.Insert(videoLine + 1, "b=AS:4000"); // Limit to 4000 kbps (4 Mbps)
                        answer.sdp = string.Join("\r\n", lines);
                        _logger.LogInformation("WebRTC: Injected 'b=AS:4000' into Answer SDP to limit remote bitrate.");
                    }
                }

                // The SDP is edited before setLocalDescription, so the local description and the
                // published answer carry the same text.
                await _peerConnection.setLocalDescription(answer);
                _logger.LogInformation("WebRTC: Created Answer for call {CallId}. SDP: {Sdp}", _currentCallId, answer.sdp);

                // The answer goes out only after the local description was set; the signaling
                // layer subscribed to RequestSendAnswerEvent sends it.
                _eventAggregator.GetEvent<RequestSendAnswerEvent>().Publish(new RequestSendAnswerPayload { CallId = _currentCallId, Sdp = answer.sdp });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while creating or sending the answer for call {CallId}.", _currentCallId);
            }
        }

        /// <summary>
        /// Offer-side completion: applies the remote answer to the connection created by
        /// PrepareAndSendOfferAsync.
        /// </summary>
        public void HandleAnswer(WebRtcSdpPayload payload)
        {
            // Unlike HandleOfferAsync, a missing connection is treated like a mismatched call and
            // just logged as a warning.
            if (payload == null || _peerConnection == null || payload.CallId != _currentCallId)
            {
                _logger.LogWarning("Received answer for an invalid or mismatched call. Current CallId: {CurrentCallId}, Received CallId: {ReceivedCallId}. Ignoring.", _currentCallId, payload?.CallId);
                return;
            }

            _logger.LogInformation("WebRTC: Handling received Answer for CallId {CallId} from {SenderId}", payload.CallId, payload.SenderId);
            var answer = new RTCSessionDescriptionInit { type = RTCSdpType.answer, sdp = payload.Sdp };
            var result = _peerConnection.setRemoteDescription(answer);

            if (result != SetDescriptionResultEnum.OK)
            {
                _logger.LogError("Failed to set remote description (answer) for call {CallId}. Result: {Result}", payload.CallId, result);
            }
        }

        /// <summary>
        /// Adds a trickled remote candidate to the current connection; null, mismatched or empty
        /// candidates are dropped with a warning.
        /// </summary>
        public void HandleIceCandidate(WebRtcIceCandidatePayload payload)
        {
            if (payload == null || _peerConnection == null || payload.CallId != _currentCallId || string.IsNullOrEmpty(payload.Candidate))
            {
                _logger.LogWarning("Received invalid or mismatched ICE candidate. Current CallId: {CurrentCallId}, Received CallId: {ReceivedCallId}. Ignoring.", _currentCallId, payload?.CallId);
                return;
            }

            _logger.LogInformation("WebRTC: Handling received ICE candidate for CallId {CallId}. Candidate: {Candidate}, SdpMid: {SdpMid}, SdpMLineIndex: {SdpMLineIndex}", payload.CallId, payload.Candidate, payload.SdpMid, payload.SdpMLineIndex);

            var candidateInit = new RTCIceCandidateInit
            {
                candidate = payload.Candidate,
                sdpMid = payload.SdpMid,
                sdpMLineIndex = payload.SdpMLineIndex,
                usernameFragment = payload.UsernameFragment,
            };

            // The parsed RTCIceCandidate is used only for the debug log; the raw init object is
            // what is handed to the connection.
            var iceCandidate = new RTCIceCandidate(candidateInit);
            _logger.LogDebug("Incoming candidate details: type={Type}, protocol={Protocol}, address={Address}, port={Port}",
                iceCandidate.type, iceCandidate.protocol, iceCandidate.address, iceCandidate.port);

            // Added even before a remote description is set; the result is not checked here.
            _peerConnection.addIceCandidate(candidateInit);
        }

        /// <summary>
        /// Builds a new connection for _currentCallId, closing any previous one first so only one
        /// connection and video endpoint exist at a time.
        /// </summary>
        private async Task CreatePeerConnectionAsync()
        {
            // Closing also disposes the old video endpoint, so its events stop firing into the new
            // call's state.
            if (_peerConnection != null)
            {
                _logger.LogWarning("Existing peer connection found. Closing it before creating a new one.");
                await ClosePeerConnectionAsync();
            }

            // Reset before the new connection's handlers are attached, so gap detection and the
            // first-frame PLI start fresh.
            _firstFrameReceived = false;
            _lastVideoSeqNum = -1;

            // Pre-resolve the STUN hostname before ICE needs it.
            await SIPDns.ResolveAsync(SIPURI.ParseSIPURIRelaxed(_serverConfig.StunServer.Url), false, CancellationToken.None);
            // Five ICE servers: the configured STUN host on the standard port 3478, two external
            // STUN servers, and the configured TURN host over UDP and over TCP, both on 3478 with
            // the same credentials. With UseRelayTransport set, only relayed (TURN) candidates are
            // used.
            var config = new RTCConfiguration
            {
                X_UseRtpFeedbackProfile = true,
                iceServers = new List<RTCIceServer>
                {
                    new RTCIceServer { urls = $"stun:{_serverConfig.StunServer.Url}:3478" },
                    new RTCIceServer { urls = $"stun:{_serverConfig.FirstExternalStunServer}" },
                    new RTCIceServer { urls = $"stun:{_serverConfig.SecondExternalStunServer}" },
                    new RTCIceServer { urls = $"turn:{_serverConfig.TurnServer.Url}:3478?transport=udp", username = _serverConfig.TurnServer.Username, credential = _serverConfig.TurnServer.Credential },
                    new RTCIceServer { urls = $"turn:{_serverConfig.TurnServer.Url}:3478?transport=tcp", username = _serverConfig.TurnServer.Username, credential = _serverConfig.TurnServer.Credential }
                },

                iceCandidatePoolSize = 10,
                iceTransportPolicy = _serverConfig.UseRelayTransport ? RTCIceTransportPolicy.relay : RTCIceTransportPolicy.all
            };

            // This step needs Initialize to have run; a null _serverConfig would have failed on
            // the DNS lookup above.
            _logger.LogDebug("Creating RTCPeerConnection for call {CallId} with configuration: {RTCConfiguration}", _currentCallId, config);

            try
            {
                // Media is set up before event handlers, and both happen before any offer or
                // answer is created.
                _peerConnection = new RTCPeerConnection(config);

                await SetupMediaEndpointsAsync(_peerConnection);
                SetupPeerConnectionEventHandlers(_peerConnection);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Failed to create or configure the RTCPeerConnection for call {CallId}.", _currentCallId);
                // On failure the partly built connection is closed and cleared, and the exception
                // is rethrown to the caller.
                _peerConnection?.close();
                _peerConnection = null;
                throw;
            }
        }

        /// <summary>
        /// On calling party (or publish) side, prepare peer connection and setup the media, then send the offer via signaling.
        /// </summary>
        public async Task PrepareAndSendOfferAsync(string callId)
        {
            // Caller side: the call id is set before CreatePeerConnectionAsync so the event
            // handlers capture it.
            _currentCallId = callId;
            await CreatePeerConnectionAsync();
            // If CreatePeerConnectionAsync throws, this line is never reached, so no offer is
            // published.
            var offer = _peerConnection.createOffer(null);
            // The local description is set before the offer is published, so the local ICE
            // candidates it starts gathering can be published as soon as they appear.
            await _peerConnection.setLocalDescription(offer);
            _eventAggregator.GetEvent<RequestSendOfferEvent>().Publish(new RequestSendOfferPayload
            {
                CallId = callId,
                Sdp = offer.sdp
            });
            _logger.LogInformation("Offer created for CallId: {CallId}", callId);
        }

        /// <summary>
        /// Connects the peer connection and the Windows video endpoint in both directions: captured
        /// frames are encoded and sent, received frames are decoded and raised as events, and
        /// decode problems lead to key frame requests.
        /// </summary>
        private async Task SetupMediaEndpointsAsync(RTCPeerConnection pc)
        {
            _logger.LogInformation("Setting up media endpoints.");

            // A new encoder and endpoint are created per connection; the old endpoint was disposed
            // in ClosePeerConnectionAsync.
            _videoEncoder = new FFmpegVideoEncoder();
            _videoEndPoint = new WindowsVideoEndPoint(_videoEncoder);

            // Only H264 and VP8 are offered or accepted, so negotiation fails if the remote
            // supports neither.
            _videoEndPoint.RestrictFormats(format => format.Codec == VideoCodecsEnum.H264 || format.Codec == VideoCodecsEnum.VP8);

            // Attempt to initialize the video source (webcam).
            var videoDevices = await WindowsVideoEndPoint.GetVideoCaptureDevices();
            // The camera is initialized only when at least one capture device is listed; otherwise
            // the flag keeps its current value.
            if (videoDevices is { Count: > 0 })
            {
                _isVideoDeviceAvailable = await _videoEndPoint.InitialiseVideoSourceDevice();
            }

            // Raised on every connection setup, not only when the value changes.
            IsVideoDeviceAvailableChanged?.Invoke(this, _isVideoDeviceAvailable);

            // The track advertises the endpoint's formats in either direction; without a camera a
            // SendRecv track is still created.
            var videoMediaTrack = new MediaStreamTrack(_videoEndPoint.GetVideoSourceFormats(),
                _videoStreamDirection == VideoStreamDirection.OneWay ? MediaStreamStatusEnum.RecvOnly : MediaStreamStatusEnum.SendRecv);
            pc.addTrack(videoMediaTrack);
            // Set up a 0.5s (500ms) jitter buffer for the incoming stream to ensure smooth playback.
            pc.VideoStream!.AddBuffer(TimeSpan.FromMilliseconds(500));

            // Encoded frames from the local camera are passed straight to the connection; this
            // only fires once StartVideo has run on connect.
            _videoEndPoint.OnVideoSourceEncodedSample += (duration, sample) =>
            {
                pc?.SendVideo(duration, sample);
            };

            // The local preview handler is attached only with a working camera.
            if (_isVideoDeviceAvailable)
            {
                _videoEndPoint.OnVideoSourceRawSample += OnLocalVideoSample;
            }

            // Decoded remote frames reach OnRemoteVideoSample, which raises
            // OnRemoteVideoFrameReady.
            _videoEndPoint.OnVideoSinkDecodedSample += OnRemoteVideoSample;

            // A decode failure usually means the decoder has lost its reference frames, so a fresh
            // key frame is requested (subject to throttling).
            _videoEndPoint.OnVideoDecodingFailed += () => RequestPeerConnectionKeyFrame(pc);

            // The first negotiated format becomes the encoder's output format, so local video is
            // sent in the codec both sides agreed on.
            pc.OnVideoFormatsNegotiated += (List<VideoFormat> videoFormats) =>
            {
                _logger.LogDebug("Negotiated video formats for call {CallId}: {Formats}", _currentCallId, string.Join(", ", videoFormats.Select(f => f.ToString())));
                _videoEndPoint.SetVideoSourceFormat(videoFormats.First());
            };
            // Receives reassembled video frames; the endpoint decodes them and raises
            // OnVideoSinkDecodedSample.
            pc.OnVideoFrameReceived += (IPEndPoint remoteEndPoint, uint timestamp, byte[] frame, VideoFormat videoFormat) =>
            {
                // The first frame may not be a key frame, so one PLI is requested; if the
                // connection is not yet connected, RequestPeerConnectionKeyFrame does nothing.
                if (!_firstFrameReceived)
                {
                    _firstFrameReceived = true;
                    _logger.LogInformation("First video packet received. Requesting KeyFrame via PLI...");
                    RequestPeerConnectionKeyFrame(pc);
                }

                // Every frame, including the first, is still passed on for decoding.
                _videoEndPoint.GotVideoFrame(remoteEndPoint, timestamp, frame, videoFormat);
            };
        }

        /// <summary>
        /// Example: last 65535 and current 0 gives (ushort)(0 - 65535) = 1, which counts as newer;
        /// last 103 and current 101 gives 65534, which does not.
        /// </summary>
        private bool IsNewer(ushort current, ushort last)
        {
            // Modular arithmetic check: if the difference is less than 32768 (half of ushort.MaxValue),
            // it means 'current' is more recent than 'last' (taking wrap-arounds into account).
            return (ushort)(current - last) < 0x8000;
        }

        /// <summary>
        /// Arms one delayed PLI; further gaps while it is pending neither restart the delay nor add
        /// a second request.
        /// </summary>
        private void SchedulePliRequest(RTCPeerConnection pc)
        {
            if (_pliCts != null) return; // A request is already pending

            // Cancelling this source makes the continuation below see a cancelled delay and skip
            // the PLI.
            _pliCts = new CancellationTokenSource();

            // Schedule a delayed key frame request; it is cancelled if a reordered packet arrives before the delay elapses.
            Task.Delay(PLI_DELAY_MS, _pliCts.Token).ContinueWith(t =>
            {
                // Runs on a thread-pool thread after 250 ms; if the gap is still open, it requests
                // a key frame and clears the pending marker.
                if (!t.IsCanceled)
                {
                    _logger.LogDebug("Executing scheduled PLI request due to sustained sequence gap.");
                    RequestPeerConnectionKeyFrame(pc);
                    _pliCts = null;
                }
            });
        }

        /// <summary>
        /// Called when an older or duplicate packet arrives; clearing the source lets the next gap
        /// schedule a new request.
        /// </summary>
        private void CancelPliRequest()
        {
            if (_pliCts != null)
            {
                _logger.LogDebug("Cancelling scheduled PLI request (gap filled or reordered packet received).");
                _pliCts.Cancel();
                _pliCts = null;
            }
        }
        /// <summary>
        /// Sends one PLI for the remote video stream, but only while connected, when the remote
        /// SSRC is known, and when at least 250 ms have passed since the last PLI actually sent.
        /// </summary>
        private void RequestPeerConnectionKeyFrame(RTCPeerConnection pc)
        {
            if (pc != null && pc.connectionState == RTCPeerConnectionState.connected)
            {
                // Example: last PLI sent at t=0, a request at t=100 ms is skipped, one at t=300 ms
                // is sent and becomes the new reference.
                if ((DateTime.Now - _lastPliRequestTime).TotalMilliseconds < PLI_INTERVAL_MS)
                {
                    _logger.LogTrace("Skipping PLI request due to throttling.");
                    return;
                }

                // The SSRCs are read fresh on each call because the remote one stays 0 until the
                // remote track's SSRC is known.
                uint localSsrc = pc.VideoLocalTrack?.Ssrc ?? 0;
                uint remoteSsrc = pc.VideoRemoteTrack?.Ssrc ?? 0;

                // A skipped send leaves _lastPliRequestTime unchanged, so a later request is not
                // throttled by it.
                if (remoteSsrc != 0)
                {
                    _logger.LogInformation("Sending manual PLI for remote SSRC {remoteSsrc}", remoteSsrc);
                    var feedback = new RTCPFeedback(localSsrc, remoteSsrc, PSFBFeedbackTypesEnum.PLI);
                    pc.SendRtcpFeedback(SDPMediaTypesEnum.video, feedback);
                    _lastPliRequestTime = DateTime.Now;
                }
                else
                {
                    _logger.LogWarning("Cannot send PLI: Remote SSRC is still 0.");
                }
            }
        }

        /// <summary>
        /// Attaches connection, ICE, signaling, RTCP, STUN and RTP event handlers to one
        /// connection; most only log, while connection state, local candidates and RTP sequence
        /// numbers drive behavior.
        /// </summary>
        private void SetupPeerConnectionEventHandlers(RTCPeerConnection pc)
        {
            // Captured once, so CallEndedEvent names the call this connection was built for even
            // if _currentCallId has changed by the time the event fires.
            var callId = _currentCallId;
            // Subscribers to OnConnectionStateChanged are notified of every state before the
            // switch acts on it.
            pc.onconnectionstatechange += async (state) =>
            {
                _logger.LogInformation("Peer connection state changed to {state}.", state);
                OnConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(state));

                switch (state)
                {
                    case RTCPeerConnectionState.connected:
                        _logger.LogInformation("Connection established. Starting media sources for call {CallId}.", _currentCallId);
                        // The local encoder's next frame is forced to be a key frame so the remote
                        // decoder can start; the camera starts only when a device was found.
                        _videoEncoder.ForceKeyFrame();
                        if (_isVideoDeviceAvailable)
                        {
                            await _videoEndPoint.StartVideo();
                        }
                        // Also asks the remote side for a key frame once the connection is up.
                        RequestPeerConnectionKeyFrame(pc);
                        break;
                    case RTCPeerConnectionState.disconnected:
                    case RTCPeerConnectionState.closed:
                    case RTCPeerConnectionState.failed:
                        _logger.LogWarning("Connection lost or closed (State: {State}). Publishing CallEndedEvent for call {CallId}.", state, _currentCallId);
                        // Disconnected, closed and failed all end the call, so a single call can
                        // publish CallEndedEvent more than once.
                        _eventAggregator.GetEvent<CallEndedEvent>().Publish(new CallEndedPayload { CallId = callId });
                        break;
                }
            };

            // Trickles each locally gathered candidate to the remote peer through signaling.
            pc.onicecandidate += (candidate) =>
            {
                // A null candidate marks the end of gathering and is not sent.
                if (candidate == null)
                {
                    _logger.LogDebug("ICE candidate gathering completed.");
                    return;
                }

                _logger.LogDebug("Generated ICE candidate: type={Type}, address={Address}, protocol={Protocol}",
                    candidate.type, candidate.address, candidate.protocol);

                // Candidates are forwarded only in these signaling states, which is once a local
                // or remote offer exists or negotiation is complete.
                if (candidate != null && (pc.signalingState == RTCSignalingState.have_remote_offer || pc.signalingState == RTCSignalingState.have_local_offer || pc.signalingState == RTCSignalingState.stable))
                {
                    _logger.LogDebug("New ICE candidate generated. Sending to remote peer for call {CallId}.", _currentCallId);
                    _eventAggregator.GetEvent<RequestSendIceCandidateEvent>().Publish(new RequestSendIceCandidatePayload
                    {
                        CallId = _currentCallId,
                        Candidate = candidate.candidate,
                        SdpMid = candidate.sdpMid,
                        SdpMLineIndex = candidate.sdpMLineIndex,
                        UsernameFragment = candidate.usernameFragment
                    });
                }
                else
                {
                    _logger.LogWarning("Cannot send ICE candidate in signaling state {State}", pc.signalingState);
                }
            };

            // Log-only handlers follow; they do not change call state.
            pc.onicecandidateerror += (candidate, message) =>
            {
                _logger.LogError("ICE candidate error $" + message + " for $" + candidate.candidate);
            };

            pc.onsignalingstatechange += () =>
            {
                _logger.LogInformation($"Signaling state changed to {pc.signalingState}.");
            };

            pc.oniceconnectionstatechange += (state) =>
            {
                _logger.LogInformation($"ICE connection state changed to {state}.");
            };

            pc.OnReceiveReport += (re, media, rr) =>
            {
                _logger.LogDebug($"RTCP Receive Report for {media} from {re}: {rr.GetDebugSummary()}");
            };

            pc.OnSendReport += (media, sr) =>
            {
                _logger.LogDebug($"RTCP Send Report for {media}: {sr.GetDebugSummary()}");
            };

            pc.GetRtpChannel().OnStunMessageReceived += (msg, ep, isRelay) =>
            {
                _logger.LogTrace($"STUN RECV {msg.Header.MessageType} from {ep}");
            };

            pc.GetRtpChannel().OnStunMessageSent += (msg, ep, isRelay) =>
            {
                _logger.LogTrace($"STUN SEND {msg.Header.MessageType} to {ep}");
            };

            pc.OnRtcpBye += (reason) => _logger.LogDebug("RTCP BYE receive, reason: " + (!string.IsNullOrWhiteSpace(reason) ? reason : "<none>") + ".");
            // Tracks video RTP sequence numbers to tell lost packets from reordered ones,
            // scheduling or cancelling a delayed PLI.
            pc.OnRtpPacketReceivedByIndex += (index, ep, media, pkt) =>
            {
                // Only video packets are tracked.
                if (media == SDPMediaTypesEnum.video)
                {
                    // The first packet of a connection only sets the baseline.
                    if (_lastVideoSeqNum != -1)
                    {
                        // Example: last 100, packet 103 is newer and not 101, so a PLI is
                        // scheduled; if 101 then arrives, it is older than 103, so it cancels that
                        // PLI.
                        if (IsNewer(pkt.Header.SequenceNumber, (ushort)_lastVideoSeqNum))
                        {
                            // Detect immediate gap (1-packet checking)
                            ushort expectedNext = (ushort)(_lastVideoSeqNum + 1);

                            // expectedNext wraps from 65535 to 0, so crossing the wrap point is
                            // not seen as a gap.
                            if (pkt.Header.SequenceNumber != expectedNext)
                            {
                                _logger.LogDebug("Video sequence gap detected: {Last} -> {Current}. Scheduling delayed PLI.", _lastVideoSeqNum, pkt.Header.SequenceNumber);

                                // Wait PLI_DELAY_MS for reordering
                                SchedulePliRequest(pc);
                            }

                            // Only newer packets move the baseline forward, so a late packet
                            // cannot move it back.
                            _lastVideoSeqNum = pkt.Header.SequenceNumber;
                        }
                        else
                        {
                            // It's a reordered packet filling the gap (or a duplicate)

                            // If a PLI request was pending, cancel it immediately because the packet arrived in time
                            CancelPliRequest();

                            // Note: We do not update _lastVideoSeqNum backwards for old packets
                        }
                    }
                    else
                    {
                        // Stores the first sequence number, which ends the -1 no-packet state.
                        _lastVideoSeqNum = pkt.Header.SequenceNumber;
                    }

                }
            };
        }

        /// <summary>
        /// Closes the peer connection and releases resources.
        /// </summary>
        public async Task ClosePeerConnectionAsync()
        {
            // Returns at once when nothing is open, which makes repeated calls and a call from
            // DisposeAsync after close harmless.
            if (_peerConnection == null && _videoEndPoint == null)
            {
                return;
            }

            _logger.LogInformation("Closing peer connection for call {CallId}.", _currentCallId);
            try
            {
                // Close errors are logged and not rethrown; the finally block still clears and
                // disposes everything.
                _peerConnection?.close();

                if (_videoEndPoint is not null)
                {
                    await _videoEndPoint.CloseVideo();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An exception occurred while closing the peer connection.");
            }
            finally
            {
                // Clearing the connection makes later signaling handlers ignore payloads until a
                // new connection is created.
                _peerConnection = null;
                _videoEndPoint?.Dispose();
                _videoEndPoint = null;
            }
        }

        /// <summary>
        /// Closes the call and then releases the three signaling subscriptions taken in the
        /// constructor; only the first call does any work.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // The subscriptions stay active while the close is awaited, so a payload that arrives
            // then can still reach the handlers.
            if (!_isDisposed)
            {
                _logger.LogInformation("Disposing WebRtcManager asynchronously.");
                await ClosePeerConnectionAsync();

                // Unsubscribe from events to prevent memory leaks
                _eventAggregator.GetEvent<ReceiveOfferEvent>().Unsubscribe(_receiveOfferToken);
                _eventAggregator.GetEvent<ReceiveIceCandidateEvent>().Unsubscribe(_receiveIceCandidateToken);
                _eventAggregator.GetEvent<ReceiveAnswerEvent>().Unsubscribe(_receiveAnswerToken);
                _isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// 處理本地攝像頭原始數據樣本
        /// </summary>
        private void OnLocalVideoSample(uint durationMilliseconds, int width, int height, byte[] sample, VideoPixelFormatsEnum pixelFormat)
        {
            // Stride is computed for 24-bit BGR pixels whatever pixelFormat says: for width 640,
            // (640 * 24 + 7) / 8 = 1920 bytes per row.
            var image = new VideoFrameEventArgs(width, height, sample, (width * System.Windows.Media.PixelFormats.Bgr24.BitsPerPixel + 7) / 8, pixelFormat);
            OnLocalVideoFrameReady?.Invoke(this, image);
        }

        /// <summary>
        /// 處理遠端視頻解碼樣本
        /// </summary>
        private void OnRemoteVideoSample(byte[] sample, uint width, uint height, int stride, VideoPixelFormatsEnum pixelFormat)
        {
            // Unlike the local path, the stride supplied by the decoder is passed through as is,
            // with only the sizes cast to int.
            var image = new VideoFrameEventArgs((int)width, (int)height, sample, stride, pixelFormat);
            OnRemoteVideoFrameReady?.Invoke(this, image);
        }
    }
}
