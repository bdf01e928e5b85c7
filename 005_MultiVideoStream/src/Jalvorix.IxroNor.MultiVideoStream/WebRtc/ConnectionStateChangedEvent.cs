/*
 * Event arguments carrying a WebRTC peer connection state, fixed at construction.
 */
using System;
using SIPSorcery.Net;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

public class ConnectionStateChangedEventArgs : EventArgs
{
    public RTCPeerConnectionState State { get; }

    public ConnectionStateChangedEventArgs(RTCPeerConnectionState state)
    {
        State = state;
    }
}
