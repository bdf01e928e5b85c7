namespace Jalvorix.IxroNor.MultiVideoStream;

public interface IMultiVideoStreamWindow : IDisposable
{
    void ShowWindow();

    Task StartCameraAsync();

    Task StopCameraAsync(bool isClosing);

    void Close();
}
