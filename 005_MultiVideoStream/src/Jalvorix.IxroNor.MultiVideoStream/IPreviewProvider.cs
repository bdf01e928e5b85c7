namespace Jalvorix.IxroNor.MultiVideoStream;

public interface IPreviewProvider
{
    VideoStreamSettingBase Setting { get; }

    Task<byte[]> GetPreviewBytesAsync();
}
