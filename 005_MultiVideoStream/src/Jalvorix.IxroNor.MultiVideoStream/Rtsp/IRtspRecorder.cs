using System.IO;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

/// <summary>
/// Records the frames of an RTSP stream as a video file.
/// </summary>
public interface IRtspRecorder : IDisposable
{
    event EventHandler<string>? OnOutput;

    void AddFrame(byte[] frame);

    Task RecordAsync(Stream targetStream);
}
