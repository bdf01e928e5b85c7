namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// A WebRTC call has no still image before it is answered: the preview shows the fallback image.
/// </summary>
public class WebRtcPreviewProvider : IPreviewProvider
{
    private readonly WebRtcVideoStreamSetting _settings;

    public WebRtcPreviewProvider(WebRtcVideoStreamSetting settings)
    {
        _settings = settings;
    }

    public VideoStreamSettingBase Setting => _settings;

    public Task<byte[]> GetPreviewBytesAsync()
    {
        return Task.FromResult(Array.Empty<byte>());
    }
}
