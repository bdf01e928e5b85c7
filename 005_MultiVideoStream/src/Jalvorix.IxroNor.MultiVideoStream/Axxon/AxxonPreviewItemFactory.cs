/*
 * Builds preview items for Axxon camera settings. CanHandle is a type test. Create casts the
 * setting, so call it only after CanHandle returned true, or the cast throws. Each item gets its
 * own AxxonPreviewProvider, and every provider shares the one injected IAxxonClient.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.Axxon;

public class AxxonPreviewItemFactory : IPreviewItemFactory
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly IAxxonClient _axxonClient;

    public AxxonPreviewItemFactory(ILoggerFactory loggerFactory, IAxxonClient axxonClient)
    {
        _loggerFactory = loggerFactory;
        _axxonClient = axxonClient;
    }

    public bool CanHandle(VideoStreamSettingBase setting)
    {
        return setting is AxxonVideoStreamSetting;
    }

    public PreviewItemViewModel Create(VideoStreamSettingBase setting, ThumbnailControlSize thumbnailControlSize)
    {
        var axxonSetting = (AxxonVideoStreamSetting)setting;

        return new PreviewItemViewModel(_loggerFactory.CreateLogger<PreviewItemViewModel>(),
            new AxxonPreviewProvider(_loggerFactory.CreateLogger<AxxonPreviewProvider>(), axxonSetting, _axxonClient),
            thumbnailControlSize);
    }
}
