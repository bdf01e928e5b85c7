/*
 * Carries one video frame's size, raw pixel bytes, pixel format and row stride to subscribers; the
 * byte array is held by reference, and only Stride can change after construction.
 */
using System;
using SIPSorceryMedia.Abstractions;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

public class VideoFrameEventArgs : EventArgs
{
    public int Width { get; }
    public int Height { get; }
    public byte[] Sample { get; }
    public VideoPixelFormatsEnum PixelFormat { get; }

    public int Stride { get; set; }

    public VideoFrameEventArgs(int width, int height, byte[] sample, int stride, VideoPixelFormatsEnum pixelFormat)
    {
        Width = width;
        Height = height;
        Sample = sample;
        PixelFormat = pixelFormat;
        Stride = stride;
    }
}
