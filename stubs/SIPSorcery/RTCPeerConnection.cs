// Stand-in for the SIPSorcery package, namespace SIPSorcery.Net: the WebRTC peer connection. It keeps the local and
// remote descriptions and the remote candidates it is given, moves its signalling state as an offer or an answer is
// set, writes a plain SDP for the tracks it was given, and raises its events. It opens no socket and carries no
// media, so the connection never reaches "connected"; close() ends it.
using System.Net;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net;

public class MediaStreamTrack
{
    private static int _nextSsrc = 0x1000;

    public MediaStreamTrack(List<VideoFormat> formats, MediaStreamStatusEnum streamStatus)
        : this(formats, streamStatus, (uint)Interlocked.Increment(ref _nextSsrc))
    {
    }

    internal MediaStreamTrack(List<VideoFormat> formats, MediaStreamStatusEnum streamStatus, uint ssrc)
    {
        Capabilities = formats;
        StreamStatus = streamStatus;
        Ssrc = ssrc;
    }

    public List<VideoFormat> Capabilities { get; }

    public MediaStreamStatusEnum StreamStatus { get; }

    public uint Ssrc { get; }
}

public class VideoStream
{
    public TimeSpan BufferDuration { get; private set; }

    public void AddBuffer(TimeSpan duration) => BufferDuration = duration;
}

public class RTCPeerConnection
{
    private readonly RTCConfiguration _configuration;
    private readonly List<RTCIceCandidateInit> _remoteCandidates = new();
    private readonly RTPChannel _rtpChannel = new();

    public RTCPeerConnection(RTCConfiguration configuration)
    {
        _configuration = configuration;
    }

    public event Action<List<VideoFormat>>? OnVideoFormatsNegotiated;

    public event Action<IPEndPoint, uint, byte[], VideoFormat>? OnVideoFrameReceived;

    public event Action<RTCPeerConnectionState>? onconnectionstatechange;

    public event Action<RTCIceCandidate?>? onicecandidate;

    public event Action<RTCIceCandidate, string>? onicecandidateerror;

    public event Action? onsignalingstatechange;

    public event Action<RTCIceConnectionState>? oniceconnectionstatechange;

    public event Action<IPEndPoint, SDPMediaTypesEnum, RTCPCompoundPacket>? OnReceiveReport;

    public event Action<SDPMediaTypesEnum, RTCPCompoundPacket>? OnSendReport;

    public event Action<string>? OnRtcpBye;

    public event Action<int, IPEndPoint, SDPMediaTypesEnum, RTPPacket>? OnRtpPacketReceivedByIndex;

    public RTCSignalingState signalingState { get; private set; } = RTCSignalingState.stable;

    public RTCPeerConnectionState connectionState { get; private set; } = RTCPeerConnectionState.@new;

    public RTCSessionDescriptionInit? localDescription { get; private set; }

    public RTCSessionDescriptionInit? remoteDescription { get; private set; }

    public IReadOnlyList<RTCIceCandidateInit> RemoteCandidates => _remoteCandidates;

    public MediaStreamTrack? VideoLocalTrack { get; private set; }

    public MediaStreamTrack? VideoRemoteTrack { get; private set; }

    public VideoStream? VideoStream { get; private set; }

    public void addTrack(MediaStreamTrack track)
    {
        VideoLocalTrack = track;
        VideoStream = new VideoStream();
    }

    public SetDescriptionResultEnum setRemoteDescription(RTCSessionDescriptionInit init)
    {
        if (connectionState == RTCPeerConnectionState.closed || string.IsNullOrWhiteSpace(init.sdp))
        {
            return SetDescriptionResultEnum.Error;
        }

        if ((init.type == RTCSdpType.offer && signalingState != RTCSignalingState.stable) ||
            (init.type == RTCSdpType.answer && signalingState != RTCSignalingState.have_local_offer))
        {
            return SetDescriptionResultEnum.Error;
        }

        remoteDescription = init;
        var ssrcLine = init.sdp.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("a=ssrc:"));
        var remoteSsrc = ssrcLine is not null && uint.TryParse(ssrcLine[7..].Split(' ')[0], out var ssrc) ? ssrc : 0;
        if (init.sdp.Contains("m=video"))
        {
            VideoRemoteTrack = new MediaStreamTrack(VideoLocalTrack?.Capabilities ?? new List<VideoFormat>(),
                MediaStreamStatusEnum.SendRecv, remoteSsrc);
            if (VideoLocalTrack is not null)
            {
                OnVideoFormatsNegotiated?.Invoke(VideoLocalTrack.Capabilities);
            }
        }

        SetSignalingState(init.type == RTCSdpType.offer ? RTCSignalingState.have_remote_offer : RTCSignalingState.stable);
        return SetDescriptionResultEnum.OK;
    }

    public RTCSessionDescriptionInit createOffer(RTCOfferOptions? options) =>
        new() { type = RTCSdpType.offer, sdp = BuildSdp() };

    public RTCSessionDescriptionInit createAnswer(RTCAnswerOptions? options) =>
        new() { type = RTCSdpType.answer, sdp = BuildSdp() };

    public Task setLocalDescription(RTCSessionDescriptionInit init)
    {
        localDescription = init;
        SetSignalingState(init.type == RTCSdpType.offer ? RTCSignalingState.have_local_offer : RTCSignalingState.stable);

        // No socket is opened, so gathering ends at once with no candidate.
        onicecandidate?.Invoke(null);
        return Task.CompletedTask;
    }

    public void addIceCandidate(RTCIceCandidateInit candidate) => _remoteCandidates.Add(candidate);

    public void SendVideo(uint durationRtpUnits, byte[] sample)
    {
        // No media transport here.
    }

    public void SendRtcpFeedback(SDPMediaTypesEnum mediaType, RTCPFeedback feedback)
    {
        // No media transport here.
    }

    public RTPChannel GetRtpChannel() => _rtpChannel;

    public void close()
    {
        if (connectionState == RTCPeerConnectionState.closed)
        {
            return;
        }

        connectionState = RTCPeerConnectionState.closed;
        SetSignalingState(RTCSignalingState.closed);
        oniceconnectionstatechange?.Invoke(RTCIceConnectionState.closed);
        onconnectionstatechange?.Invoke(RTCPeerConnectionState.closed);
    }

    private void SetSignalingState(RTCSignalingState state)
    {
        if (signalingState != state)
        {
            signalingState = state;
            onsignalingstatechange?.Invoke();
        }
    }

    private string BuildSdp()
    {
        var formats = VideoLocalTrack?.Capabilities ?? new List<VideoFormat>();
        var direction = VideoLocalTrack?.StreamStatus switch
        {
            MediaStreamStatusEnum.RecvOnly => "recvonly",
            MediaStreamStatusEnum.SendOnly => "sendonly",
            MediaStreamStatusEnum.Inactive => "inactive",
            _ => "sendrecv"
        };
        var lines = new List<string>
        {
            "v=0",
            $"o=- {Environment.TickCount64} 2 IN IP4 127.0.0.1",
            "s=-",
            "t=0 0"
        };
        if (VideoLocalTrack is not null)
        {
            lines.Add($"m=video 9 UDP/TLS/RTP/SAVPF {string.Join(' ', formats.Select(f => f.FormatID))}");
            lines.Add("c=IN IP4 0.0.0.0");
            lines.Add("a=mid:0");
            lines.Add($"a={direction}");
            lines.AddRange(formats.Select(f => $"a=rtpmap:{f.FormatID} {f.Codec}/{f.ClockRate}"));
            lines.Add($"a=ssrc:{VideoLocalTrack.Ssrc} cname:ixronor");
        }

        return string.Join("\r\n", lines) + "\r\n";
    }
}
