namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// The lane device's WebRTC video for a call.
/// </summary>
public class WebRtcVideoStreamSetting : VideoStreamSettingBase
{
    public long LotId { get; set; }

    public long LaneId { get; set; }

    public string? CallId { get; set; }

    public VideoStreamDirection VideoStreamDirection { get; set; }

    public WebRtcServerConfig ServerConfig { get; set; } = new();

    public WebRtcSessionSettings ToSessionSettings()
    {
        return new WebRtcSessionSettings
        {
            ParticipantId = string.IsNullOrWhiteSpace(CallId) ? $"{LotId}_{LaneId}" : CallId,
            LotId = LotId,
            LaneId = LaneId,
            VideoStreamDirection = VideoStreamDirection,
            ServerConfig = ServerConfig
        };
    }
}
