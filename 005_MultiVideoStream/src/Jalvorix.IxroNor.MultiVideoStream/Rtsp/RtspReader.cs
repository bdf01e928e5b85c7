/*
 * Pulls an RTSP stream through an FFmpeg process and turns it into fixed-size raw RGB24 frames.
 * Start launches FFmpeg with its output piped into ReadAsync. ReadAsync collects bytes until a
 * whole frame is present and then raises OnFrameRecieved. Stop cancels the shared token, which
 * ends both FFmpeg and the read loop. That token is never reset, so an instance that has been
 * stopped cannot be started again.
 */
using FFMpegCore;
using FFMpegCore.Arguments;
using FFMpegCore.Enums;
using FFMpegCore.Pipes;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

/// <summary>
/// Read RTSP stream using FFmpeg.
/// </summary>
public sealed class RtspReader : IRtspReader
{
    private static readonly TimeSpan ConnectionIdleDelay = TimeSpan.FromMilliseconds(100);

    private readonly Uri _rtspAddress;
    private readonly RtspTransport _rtspTransport;
    private readonly int _imageWidth, _imageHeight;
    private readonly FFMpegLogLevel _logLevel;
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Get notified when new frame available.
    /// </summary>
    public event EventHandler<byte[]>? OnFrameRecieved;
    /// <summary>
    /// Output messages sent by FFmpeg.
    /// </summary>
    public event EventHandler<string>? OnOutput;

    public RtspReader(Uri rtspAddress, RtspTransport rtspTransport, int imageWidth, int imageHeight, FFMpegLogLevel logLevel = FFMpegLogLevel.Fatal)
    {
        _rtspAddress = rtspAddress ?? throw new ArgumentNullException(nameof(rtspAddress));
        _rtspTransport = rtspTransport;
        _imageWidth = imageWidth;
        _imageHeight = imageHeight;
        _logLevel = logLevel;
    }

    /// <summary>
    /// Start processing stream.
    /// </summary>
    public void Start()
    {
        // Once Stop has run, this throws OperationCanceledException, so each reader runs at most
        // one session.
        _cts.Token.ThrowIfCancellationRequested();

        // The task from ProcessAsynchronously is not awaited, so Start returns as soon as FFmpeg
        // is launched, and frames then arrive on a background thread.
        FFMpegArguments
            .FromUrlInput(
                _rtspAddress,
                options => options
                    .WithArgument(new CustomArgument($"-rtsp_transport {_rtspTransport.ToString().ToLowerInvariant()}"))
                    .UsingMultithreading(true))
            .OutputToPipe(
                new StreamPipeSink(ReadAsync),
                options => options
                    .Resize(_imageWidth, _imageHeight)
                    .ForceFormat("rawvideo")
                    .ForcePixelFormat("rgb24"))
            .CancellableThrough(_cts.Token)
            .WithLogLevel(_logLevel)
            .NotifyOnOutput(message => this.OnOutput?.Invoke(this, message))
            .NotifyOnError(message => this.OnOutput?.Invoke(this, message))
            .ProcessAsynchronously(true);
    }

    /// <summary>
    /// Stop processing stream.
    /// </summary>
    public void Stop() => _cts.Cancel();

    /// <summary>
    /// Releases the resources used by this instance.
    /// </summary>
    public void Dispose() => this._cts.Dispose();

    private async Task ReadAsync(Stream stream, CancellationToken cancellationToken)
    {
        // Each frame is three bytes per pixel, so 1920x1080 gives 6,220,800 bytes. The buffer
        // holds three frames.
        int imageSize = _imageWidth * _imageHeight * 3;
        byte[] buffer = new byte[imageSize * 3];
        int position = 0;
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The inner loop below always leaves position below imageSize, so at least two
                // frames of free space remain for each read.
                var bytesRead = await stream.ReadAsync(buffer.AsMemory(position, buffer.Length - position), cancellationToken);

                if (bytesRead == 0)
                {
                    // A zero-byte read is treated as an idle connection: the loop waits 100 ms and
                    // reads again rather than ending.
                    await Task.Delay(ConnectionIdleDelay, cancellationToken);
                    continue;
                }

                position += bytesRead;
                // Example at 1920x1080: with 7,000,000 bytes buffered, one frame is raised, the
                // 779,200 leftover bytes are moved to the front, and position becomes 779,200.
                while (position >= imageSize)
                {
                    // The same buffer object is passed every time, and the first imageSize bytes
                    // are the frame. Handlers must copy those bytes before they return, because
                    // the BlockCopy below overwrites them.
                    this.OnFrameRecieved?.Invoke(this, buffer);
                    Buffer.BlockCopy(buffer, imageSize, buffer, 0, position - imageSize);
                    position -= imageSize;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Stop requested.
        }
    }
}
