/*
 * Builds thumbnail preview items for RTSP stream settings: `CanHandle` claims only
 * `RtspVideoStreamSetting` instances, and `Create` wraps each one in an `RtspPreviewProvider`
 * inside a `PreviewItemViewModel`.
 */
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

public class RtspPreviewItemFactory : IPreviewItemFactory
{
    private readonly ILoggerFactory _loggerFactory;

    public RtspPreviewItemFactory(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public bool CanHandle(VideoStreamSettingBase setting)
    {
        return setting is RtspVideoStreamSetting;
    }

    public MultiVideoStream.ViewModel.PreviewItemViewModel? Create(VideoStreamSettingBase setting, MultiVideoStream.ViewModel.ThumbnailControlSize thumbnailControlSize)
    {
        // The direct cast throws for any other setting type, so callers must check `CanHandle`
        // first.
        var rtspSetting = (RtspVideoStreamSetting)setting;
        return new MultiVideoStream.ViewModel.PreviewItemViewModel(
            _loggerFactory.CreateLogger<MultiVideoStream.ViewModel.PreviewItemViewModel>(),
            new RtspPreviewProvider(
                _loggerFactory.CreateLogger<RtspPreviewProvider>(),
                rtspSetting),
                thumbnailControlSize);
    }
}
