// Stand-in for the SIPSorcery package, namespace SIPSorcery.Net: the WebRTC data types, states and RTP/RTCP/STUN
// message types the WebRTC code names.
using System.Net;

namespace SIPSorcery.Net;

public enum RTCSdpType
{
    answer,
    offer
}

public enum SetDescriptionResultEnum
{
    OK,
    Error
}

public enum RTCSignalingState
{
    stable,
    have_local_offer,
    have_remote_offer,
    closed
}

public enum RTCPeerConnectionState
{
    @new,
    connecting,
    connected,
    disconnected,
    failed,
    closed
}

public enum RTCIceConnectionState
{
    @new,
    checking,
    connected,
    disconnected,
    failed,
    closed
}

public enum RTCIceTransportPolicy
{
    all,
    relay
}

public enum SDPMediaTypesEnum
{
    audio,
    video
}

public enum MediaStreamStatusEnum
{
    SendRecv,
    SendOnly,
    RecvOnly,
    Inactive
}

public enum PSFBFeedbackTypesEnum
{
    PLI = 1
}

public enum RTCIceCandidateType
{
    host,
    srflx,
    prflx,
    relay
}

public enum RTCIceProtocol
{
    udp,
    tcp
}

public class RTCSessionDescriptionInit
{
    public RTCSdpType type { get; set; }

    public string sdp { get; set; } = string.Empty;
}

public class RTCOfferOptions
{
}

public class RTCAnswerOptions
{
}

public class RTCIceServer
{
    public string urls { get; set; } = string.Empty;

    public string? username { get; set; }

    public string? credential { get; set; }
}

public class RTCConfiguration
{
    public List<RTCIceServer> iceServers { get; set; } = new();

    public RTCIceTransportPolicy iceTransportPolicy { get; set; }

    public int iceCandidatePoolSize { get; set; }

    public bool X_UseRtpFeedbackProfile { get; set; }

    public override string ToString() =>
        $"iceServers=[{string.Join(", ", iceServers.Select(s => s.urls))}], iceTransportPolicy={iceTransportPolicy}";
}

public class RTCIceCandidateInit
{
    public string candidate { get; set; } = string.Empty;

    public string? sdpMid { get; set; }

    public ushort sdpMLineIndex { get; set; }

    public string? usernameFragment { get; set; }
}

/// <summary>An ICE candidate; its fields are read from the SDP attribute
/// "candidate:{foundation} {component} {protocol} {priority} {address} {port} typ {type} …".</summary>
public class RTCIceCandidate
{
    public RTCIceCandidate(RTCIceCandidateInit init)
    {
        candidate = init.candidate;
        sdpMid = init.sdpMid;
        sdpMLineIndex = init.sdpMLineIndex;
        usernameFragment = init.usernameFragment;

        var fields = init.candidate.Replace("candidate:", string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length >= 8)
        {
            Enum.TryParse(fields[2], true, out RTCIceProtocol parsedProtocol);
            protocol = parsedProtocol;
            address = fields[4];
            port = ushort.TryParse(fields[5], out var parsedPort) ? parsedPort : (ushort)0;
            Enum.TryParse(fields[7], true, out RTCIceCandidateType parsedType);
            type = parsedType;
        }
    }

    public string candidate { get; }

    public string? sdpMid { get; }

    public ushort sdpMLineIndex { get; }

    public string? usernameFragment { get; }

    public RTCIceCandidateType type { get; }

    public RTCIceProtocol protocol { get; }

    public string? address { get; }

    public ushort port { get; }
}

public class RTCPFeedback
{
    public RTCPFeedback(uint senderSsrc, uint mediaSsrc, PSFBFeedbackTypesEnum feedbackType)
    {
        SenderSSRC = senderSsrc;
        MediaSSRC = mediaSsrc;
        FeedbackType = feedbackType;
    }

    public uint SenderSSRC { get; }

    public uint MediaSSRC { get; }

    public PSFBFeedbackTypesEnum FeedbackType { get; }
}

public class RTCPCompoundPacket
{
    public string GetDebugSummary() => "RTCP compound packet";
}

public class RTPHeader
{
    public ushort SequenceNumber { get; set; }
}

public class RTPPacket
{
    public RTPHeader Header { get; } = new();
}

public enum STUNMessageTypesEnum
{
    BindingRequest = 0x0001,
    BindingSuccessResponse = 0x0101
}

public class STUNHeader
{
    public STUNMessageTypesEnum MessageType { get; set; }
}

public class STUNMessage
{
    public STUNHeader Header { get; } = new();
}

public class RTPChannel
{
    public event Action<STUNMessage, IPEndPoint, bool>? OnStunMessageReceived;

    public event Action<STUNMessage, IPEndPoint, bool>? OnStunMessageSent;
}
