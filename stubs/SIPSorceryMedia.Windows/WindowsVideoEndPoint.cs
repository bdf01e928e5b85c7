// Stand-in for the SIPSorceryMedia.Windows package: the webcam end point. This machine has no capture device, so
// the list of devices is empty, the source never starts and no frame is encoded or decoded; the formats offered
// are H264 and VP8, less those the caller restricts away.
using System.Net;
using SIPSorceryMedia.Abstractions;
using SIPSorceryMedia.FFmpeg;

namespace SIPSorceryMedia.Windows;

public class VideoCaptureDeviceInfo
{
    public string? ID { get; set; }

    public string? Name { get; set; }
}

public class WindowsVideoEndPoint : IDisposable
{
    private readonly FFmpegVideoEncoder _encoder;
    private Func<VideoFormat, bool> _filter = _ => true;
    private VideoFormat? _sourceFormat;

    public WindowsVideoEndPoint(FFmpegVideoEncoder encoder)
    {
        _encoder = encoder;
    }

    public event Action<uint, byte[]>? OnVideoSourceEncodedSample;

    public event Action<uint, int, int, byte[], VideoPixelFormatsEnum>? OnVideoSourceRawSample;

    public event Action<byte[], uint, uint, int, VideoPixelFormatsEnum>? OnVideoSinkDecodedSample;

    public event Action? OnVideoDecodingFailed;

    public static Task<List<VideoCaptureDeviceInfo>> GetVideoCaptureDevices() =>
        Task.FromResult(new List<VideoCaptureDeviceInfo>());

    public void RestrictFormats(Func<VideoFormat, bool> filter) => _filter = filter;

    public Task<bool> InitialiseVideoSourceDevice() => Task.FromResult(false);

    public List<VideoFormat> GetVideoSourceFormats() =>
        new[] { new VideoFormat(VideoCodecsEnum.H264, 96), new VideoFormat(VideoCodecsEnum.VP8, 100) }
            .Where(_filter)
            .ToList();

    public void SetVideoSourceFormat(VideoFormat format) => _sourceFormat = format;

    public void GotVideoFrame(IPEndPoint remoteEndPoint, uint timestamp, byte[] frame, VideoFormat format)
    {
        // No decoder here: received frames are dropped.
    }

    public Task StartVideo() => Task.CompletedTask;

    public Task CloseVideo() => Task.CompletedTask;

    public void Dispose()
    {
    }
}
