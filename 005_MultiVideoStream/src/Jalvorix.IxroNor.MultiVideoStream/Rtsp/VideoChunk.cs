using Microsoft.IO; // RecyclableMemoryStreamManager
using System;
using System.IO;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

/// <summary>
/// Video chunk.
/// </summary>
public sealed class VideoChunk : IDisposable
{
    /// <summary>
    /// All chunks draw their streams from one shared pool; Dispose hands the stream back to it.
    /// </summary>
    private static readonly RecyclableMemoryStreamManager _manager = new RecyclableMemoryStreamManager();
    private const int MaxCount = 300;
    private readonly Stream _stream;

    /// <summary>
    /// Get timestamp of the first frame.
    /// </summary>
    public DateTime FirstTimestamp { get; private set; }

    /// <summary>
    /// Get timestamp of the last frame.
    /// </summary>
    public DateTime LastTimestamp { get; private set; }

    /// <summary>
    /// Get number of frames.
    /// </summary>
    public int FramesCounter { get; private set; }

    public Stream Frames => this._stream;

    public VideoChunk()
    {
        _stream = _manager.GetStream();
    }

    public bool TryAdd(ReadOnlySpan<byte> frame)
    {
        // A chunk holds at most 300 frames; on false the caller must start a new chunk.
        if (this.FramesCounter >= MaxCount)
        {
            return false;
        }

        // The first frame sets both timestamps, so a one-frame chunk spans zero time. Times record
        // when a frame was added, in local time.
        if (this.FramesCounter == 0)
        {
            this.FirstTimestamp = DateTime.Now;
            this.LastTimestamp = this.FirstTimestamp;
        }
        else
        {
            this.LastTimestamp = DateTime.Now;
        }
        _stream.Write(frame);
        this.FramesCounter++;
        return true;
    }

    public void Dispose()
    {
        _stream.Dispose();
    }
}
