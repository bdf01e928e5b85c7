namespace Jalvorix.IxroNor.MultiVideoStream;

public interface IVideoControl
{
    VideoStreamSettingBase? Settings { get; set; }

    Task StartCameraAsync();

    Task StopCameraAsync(bool isClosing);
}
