/*
 * Records incoming raw frames into temporary MP4 chunks and then joins the chunks into one video.
 * AddFrame fills a VideoChunk in memory. When that chunk is full, it is handed to SaveChunk, which
 * encodes it with FFmpeg into a numbered file in a hidden temporary folder. RecordAsync flushes
 * the last chunk, waits for all saves to finish, concatenates the files and copies the result to
 * the caller's stream. A one-slot semaphore keeps AddFrame and RecordAsync from interleaving.
 * Dispose deletes the temporary folder.
 */
using FFMpegCore;
using FFMpegCore.Arguments;
using FFMpegCore.Enums;
using FFMpegCore.Pipes;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

/// <summary>
/// Mechanism saving frame provided by RTSP stream as video file.
/// </summary>
public sealed class RtspRecorder : IRtspRecorder
{
    /// <summary>
    /// The folder is a relative path, so it is created under the process working directory.
    /// </summary>
    private readonly string _tempDirectory = Guid.NewGuid().ToString();
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    private readonly int _imageWidth, _imageHeight;
    private readonly string _imageFormat;
    private readonly FFMpegLogLevel _logLevel;

    private VideoChunk? _chunk;
    private int _chunkCounter;
    /// <summary>
    /// A chain of every pending chunk save, built up with Task.WhenAll. RecordAsync awaits it so
    /// that no chunk file is still being written when the concatenation starts.
    /// </summary>
    private Task _saveChunkTask;
    private bool _disposed;

    /// <summary>
    /// Output messages sent by FFmpeg.
    /// </summary>
    public event EventHandler<string>? OnOutput;

    /// <summary>
    /// Initializes a new instance of the <see cref="RtspRecorder"/> class.
    /// </summary>
    /// <param name="imageWidth">Image width.</param>
    /// <param name="imageHeight">Image height.</param>
    /// <param name="imageFormat">Image format.</param>
    public RtspRecorder(int imageWidth, int imageHeight, string imageFormat, FFMpegLogLevel logLevel = FFMpegLogLevel.Fatal)
    {
        _imageWidth = imageWidth;
        _imageHeight = imageHeight;
        _imageFormat = imageFormat;
        _logLevel = logLevel;
        _saveChunkTask = Task.CompletedTask;
    }

    ~RtspRecorder() => this.Dispose(false);

    /// <summary>
    /// Saves frame to video file.
    /// </summary>
    /// <param name="frame">Source frame.</param>
    public void AddFrame(byte[] frame) => AddFrame(new ReadOnlySpan<byte>(frame, 0, _imageWidth * _imageHeight * 3));

    /// <summary>
    /// Saves frame to video file.
    /// </summary>
    /// <param name="frame">Source frame.</param>
    public void AddFrame(ReadOnlySpan<byte> frame)
    {
        _semaphore.Wait();
        try
        {
            if (_chunk == null)
                _chunk = new VideoChunk();

            // A VideoChunk refuses frames once it holds 300 of them, which is 12 seconds at the 25
            // fps used for encoding.
            if (_chunk.TryAdd(frame))
            {
                return;
            }

            // SaveChunk runs synchronously up to its first await, and that part increments
            // _chunkCounter. Because this happens under the semaphore, chunk file numbers follow
            // the order in which chunks were filled.
            _saveChunkTask = Task.WhenAll(_saveChunkTask, SaveChunk(_chunk));
            _chunk = null;
        }
        finally
        {
            _semaphore.Release();
        }
        // The semaphore is released before this recursive call, and the call puts the frame that
        // did not fit into a fresh chunk.
        AddFrame(frame);
    }

    /// <summary>
    /// Creates video file based on saved frames then writes video file data to the target stream.
    /// </summary>
    public async Task RecordAsync(Stream targetStream)
    {
        // After Cancel has been called, this wait throws OperationCanceledException and nothing is
        // recorded.
        await _semaphore.WaitAsync(_cts.Token);
        try
        {
            if (_chunk != null)
            {
                _saveChunkTask = Task.WhenAll(_saveChunkTask, SaveChunk(_chunk));
                _chunk = null;
            }
            await _saveChunkTask;

            // Numbers that never produced a file are dropped here, such as a chunk whose encoding
            // failed with an IOException. Chunks with no frames return before the counter is
            // incremented, so they never take a number.
            string[] inputFiles = Enumerable.Range(1, _chunkCounter).Select(i => Path.Combine(Path.GetFullPath(_tempDirectory), $"{i}.mp4")).Where(x => File.Exists(x)).ToArray();

            if (inputFiles.Length == 0)
                return;

            // The joined file goes into the same temporary folder, so Dispose removes it together
            // with the chunks.
            string outputFileName = Path.Combine(_tempDirectory, $"{Guid.NewGuid()}.mp4");
            await FFMpegArguments
                .FromDemuxConcatInput(inputFiles, options => options
                    .UsingMultithreading(true))
                .OutputToFile(outputFileName, true)
                .CancellableThrough(_cts.Token)
                .WithLogLevel(_logLevel)
                .NotifyOnOutput(message => this.OnOutput?.Invoke(this, message))
                .NotifyOnError(message => this.OnOutput?.Invoke(this, message))
                .ProcessAsynchronously(true);

            using var outputFile = File.OpenRead(outputFileName);
            await outputFile.CopyToAsync(targetStream, _cts.Token);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Cancel current recording.
    /// </summary>
    public void Cancel() => this._cts.Cancel();

    /// <summary>
    /// Releases the resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private async Task SaveChunk(VideoChunk chunk)
    {
        try
        {
            // An empty chunk is skipped but still disposed by the finally block.
            if (chunk.FramesCounter == 0)
                return;

            if (!Directory.Exists(_tempDirectory))
                Directory.CreateDirectory(_tempDirectory).Attributes |= FileAttributes.Hidden;
            chunk.Frames.Seek(0, SeekOrigin.Begin);

            // Create video chunk.
            try
            {
                await FFMpegArguments
                    .FromPipeInput(new StreamPipeSource(chunk.Frames), options => options
                        .Resize(_imageWidth, _imageHeight)
                        .ForcePixelFormat(_imageFormat)
                        .ForceFormat("rawvideo")
                        .UsingMultithreading(true))
                    .OutputToFile(Path.Combine(_tempDirectory, $"{++_chunkCounter}.mp4"), true, options => options
                        .WithVideoCodec("mpeg4")
                        .WithDuration(chunk.LastTimestamp - chunk.FirstTimestamp)
                        .WithFramerate(25.0)
                        .WithArgument(new CustomArgument("-q:v 5"))) // lower value = higher quality.
                    .CancellableThrough(_cts.Token)
                    .WithLogLevel(_logLevel)
                    .NotifyOnOutput(message => this.OnOutput?.Invoke(this, message))
                    .NotifyOnError(message => this.OnOutput?.Invoke(this, message))
                    .ProcessAsynchronously(true);
            }
            catch (IOException ex)
            {
                this.OnOutput?.Invoke(this, "An error occurred while save chunk: " + ex.Message);
            }
        }
        finally
        {
            // Disposing here releases the pooled memory stream whether or not encoding succeeded.
            // AddFrame and RecordAsync set _chunk to null once a save starts, so this is the only
            // place a full chunk is released.
            chunk.Dispose();
        }
    }

    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // When called from the finalizer, only the folder is removed, because managed objects
            // may already have been finalized.
            if (disposing)
            {
                _chunk?.Dispose();
                _cts.Dispose();
            }

            try
            {
                // The recursive delete removes the chunk files and the joined output together.
                Directory.Delete(_tempDirectory, true);
            }
            catch (DirectoryNotFoundException)
            {
                // It's ok.
            }

            _disposed = true;
        }
    }
}
