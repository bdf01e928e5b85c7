namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

/// <summary>
/// Reads an RTSP stream frame by frame.
/// </summary>
public interface IRtspReader : IDisposable
{
    event EventHandler<byte[]>? OnFrameRecieved;

    event EventHandler<string>? OnOutput;

    void Start();

    void Stop();
}
