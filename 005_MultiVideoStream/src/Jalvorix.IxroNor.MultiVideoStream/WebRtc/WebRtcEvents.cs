/*
 * Declares the Prism event-aggregator events and payloads that carry call signaling between the
 * WebRTC code and the rest of the client. Receive events report what the remote side did: incoming
 * calls, rejections, ended calls, errors, SDP offers and answers, and ICE candidates. Request
 * events are published to accept, reject or end a call, to send offers, answers or candidates, and
 * to register a participant. Publishers and subscribers meet only through these types, so changing
 * a payload affects both ends.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

// --- Payloads ---------------------------------------------------------------

public class IncomingCallPayload
{
    /// <summary>
    /// default! only silences the nullable warning; at run time the property is null until a
    /// publisher sets it.
    /// </summary>
    public string CallId { get; set; } = default!;
    public string? CallerId { get; set; }
}

public class CallRejectedPayload
{
    public string CallId { get; set; } = default!;
}

public class CallEndedPayload
{
    public string CallId { get; set; } = default!;
}

public class CallErrorPayload
{
    public string Message { get; set; } = default!;
}

// --- Receive events ---------------------------------------------------------

/// <summary>Client receives an incoming call offer.</summary>
public class IncomingCallEvent : PubSubEvent<IncomingCallPayload> { }

/// <summary>Client receives - peer has rejected the call.</summary>
public class CallRejectedEvent : PubSubEvent<CallRejectedPayload> { }

/// <summary>Client receives - peer ended the call.</summary>
public class CallEndedEvent : PubSubEvent<CallEndedPayload> { }

/// <summary>
/// Has no payload, so subscribers learn only that it fired, not which call it concerns.
/// </summary>
public class CurrentCallEndedEvent : PubSubEvent { }

/// <summary>Client receives - call could not be established (e.g. offline).</summary>
public class CallErrorEvent : PubSubEvent<CallErrorPayload> { }

public class RequestUnregisterParticipantEvent : PubSubEvent { }

// --- Send events --------------------------------------------------------

public class WebRtcSdpPayload
{
    public string CallId { get; set; } = default!;
    public string? SenderId { get; set; }
    public string Sdp { get; set; } = default!;
}

public class WebRtcIceCandidatePayload
{
    public string CallId { get; set; } = default!;
    public string? SenderId { get; set; }
    public string Candidate { get; set; } = default!;
    public string? SdpMid { get; set; }
    /// <summary>
    /// Zero-based index of the SDP media line the candidate belongs to; the ushort type rules out
    /// negative values.
    /// </summary>
    public ushort SdpMLineIndex { get; set; }
    public string? UsernameFragment { get; set; }
}

public class ReceiveAnswerEvent : PubSubEvent<WebRtcSdpPayload> { }

public class ReceiveIceCandidateEvent : PubSubEvent<WebRtcIceCandidatePayload> { }

public class ReceiveOfferEvent : PubSubEvent<WebRtcSdpPayload> { }

public class RequestAcceptCallPayload
{
    public string CallId { get; set; } = default!;
}

public class RequestRejectCallPayload
{
    public string CallId { get; set; } = default!;
}

public class RequestEndCallPayload
{
    public string CallId { get; set; } = default!;
}

public class RequestSendOfferPayload
{
    /// <summary>
    /// CallId may be left null in send requests, whereas the received payloads declare it non-null.
    /// </summary>
    public string? CallId { get; set; }
    public string Sdp { get; set; } = default!;
}

public class RequestSendIceCandidatePayload
{
    public string? CallId { get; set; }
    public string Candidate { get; set; } = default!;
    public string? SdpMid { get; set; }
    public ushort SdpMLineIndex { get; set; }
    public string? UsernameFragment { get; set; }
}

// Publish these to drive the client -> agent calling diagram.
public class RequestAcceptCallEvent : PubSubEvent<RequestAcceptCallPayload> { }

public class RequestRejectCallEvent : PubSubEvent<RequestRejectCallPayload> { }

public class RequestEndCallEvent : PubSubEvent<RequestEndCallPayload> { }

public class RequestSendOfferEvent : PubSubEvent<RequestSendOfferPayload> { }

public class RequestSendIceCandidateEvent : PubSubEvent<RequestSendIceCandidatePayload> { }

public class RequestSendAnswerPayload
{
    public string? CallId { get; set; }
    public string Sdp { get; set; } = default!;
}

public class RequestSendAnswerEvent : PubSubEvent<RequestSendAnswerPayload> { }

public class RequestRegisterWebRtcParticipantPayload
{
    public string ParticipantId { get; set; } = default!;
}

/// <summary>
/// Carries the participant id to register; its counterpart, RequestUnregisterParticipantEvent, has
/// no payload.
/// </summary>
public class RequestRegisterWebRtcParticipantEvent : PubSubEvent<RequestRegisterWebRtcParticipantPayload> { }
