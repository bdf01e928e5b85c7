/*
 * Creates preview items for DVR settings. CanHandle accepts only DvrVideoStreamSetting, and Create
 * casts to that type, so call it only after a true CanHandle. Each item wraps a new
 * DvrPreviewProvider, with loggers from the injected factory.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr;

public class DvrPreviewItemFactory : IPreviewItemFactory
{
    private readonly ILoggerFactory _loggerFactory;

    public DvrPreviewItemFactory(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public bool CanHandle(VideoStreamSettingBase setting)
    {
        return setting is DvrVideoStreamSetting;
    }

    public PreviewItemViewModel Create(VideoStreamSettingBase setting, ThumbnailControlSize thumbnailControlSize)
    {
        var dvrSetting = (DvrVideoStreamSetting)setting;

        return new PreviewItemViewModel(_loggerFactory.CreateLogger<PreviewItemViewModel>(), new DvrPreviewProvider(_loggerFactory.CreateLogger<DvrPreviewProvider>(), dvrSetting),
            thumbnailControlSize);
    }
}
