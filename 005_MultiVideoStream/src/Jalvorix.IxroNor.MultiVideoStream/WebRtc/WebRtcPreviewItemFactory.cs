using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

public class WebRtcPreviewItemFactory : IPreviewItemFactory
{
    private readonly ILoggerFactory _loggerFactory;

    public WebRtcPreviewItemFactory(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public bool CanHandle(VideoStreamSettingBase setting)
    {
        return setting is WebRtcVideoStreamSetting;
    }

    public PreviewItemViewModel Create(VideoStreamSettingBase setting, ThumbnailControlSize thumbnailControlSize)
    {
        var webRtcSetting = (WebRtcVideoStreamSetting)setting;

        return new PreviewItemViewModel(_loggerFactory.CreateLogger<PreviewItemViewModel>(),
            new WebRtcPreviewProvider(webRtcSetting), thumbnailControlSize);
    }
}
