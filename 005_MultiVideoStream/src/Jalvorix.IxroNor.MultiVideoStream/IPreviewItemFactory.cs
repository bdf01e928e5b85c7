using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream;

public interface IPreviewItemFactory
{
    bool CanHandle(VideoStreamSettingBase setting);

    PreviewItemViewModel? Create(VideoStreamSettingBase setting, ThumbnailControlSize thumbnailControlSize);
}
