namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc.Services;

/// <summary>
/// Where a lane's WebRTC call stands.
/// </summary>
public enum CallState
{
    Idle,
    WaitingForCall,
    Connecting,
    Connected,
    Ended,
    Rejected,
    Failed
}
