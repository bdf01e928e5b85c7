// Stand-in for the SIPSorceryMedia.FFmpeg package: FFmpegInit records where the FFmpeg libraries are; the encoder
// keeps its key-frame request. No native FFmpeg code is loaded.
using Microsoft.Extensions.Logging;

namespace SIPSorceryMedia.FFmpeg;

public enum FfmpegLogLevelEnum
{
    AV_LOG_QUIET = -8,
    AV_LOG_ERROR = 16,
    AV_LOG_WARNING = 24,
    AV_LOG_INFO = 32,
    AV_LOG_VERBOSE = 40
}

public static class FFmpegInit
{
    public static string? LibPath { get; private set; }

    public static void Initialise(FfmpegLogLevelEnum? logLevel = null, string? libPath = null, ILogger? logger = null)
    {
        LibPath = libPath;
        logger?.LogInformation("FFmpeg libraries path set to {LibPath} (log level {LogLevel}).", libPath, logLevel);
    }
}

public sealed class FFmpegVideoEncoder : IDisposable
{
    public bool KeyFrameRequested { get; private set; }

    public void ForceKeyFrame() => KeyFrameRequested = true;

    public void Dispose()
    {
    }
}
