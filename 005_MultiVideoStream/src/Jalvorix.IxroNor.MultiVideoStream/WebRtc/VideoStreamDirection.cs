namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// Which way video goes on a lane's WebRTC call (the server and the lane send it as a number).
/// </summary>
public enum VideoStreamDirection
{
    /// <summary>No video.</summary>
    None = 0,

    /// <summary>The lane's video to the agent only.</summary>
    OneWay = 1,

    /// <summary>The lane's video to the agent and the agent's webcam to the lane.</summary>
    TwoWay = 2
}
