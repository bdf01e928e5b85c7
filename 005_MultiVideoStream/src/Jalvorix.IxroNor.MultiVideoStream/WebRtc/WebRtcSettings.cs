namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// Local WebRTC settings (section "WebRtcSettings" of settings.json).
/// </summary>
public class WebRtcSettings
{
    /// <summary>
    /// Folder holding the FFmpeg libraries the WebRTC video codecs use.
    /// </summary>
    public string? FFmpegPath { get; set; }
}
