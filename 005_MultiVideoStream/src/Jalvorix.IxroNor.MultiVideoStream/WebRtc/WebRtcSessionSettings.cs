namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// What one WebRTC video session needs: the participant the agent registers as (the call's id, or the lot and lane
/// when there is no call), the lane, the video direction and the STUN/TURN servers.
/// </summary>
public class WebRtcSessionSettings
{
    public string ParticipantId { get; set; } = string.Empty;

    public long LotId { get; set; }

    public long LaneId { get; set; }

    public VideoStreamDirection VideoStreamDirection { get; set; }

    public WebRtcServerConfig ServerConfig { get; set; } = new();
}
