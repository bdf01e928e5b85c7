// Stand-in for the SIPSorceryMedia.Abstractions package: video codecs, pixel formats and the video format of a track.
namespace SIPSorceryMedia.Abstractions;

public enum VideoCodecsEnum
{
    VP8,
    H264
}

public enum VideoPixelFormatsEnum
{
    Rgb,
    Bgr,
    Bgra
}

public struct VideoFormat
{
    public VideoFormat(VideoCodecsEnum codec, int formatId, int clockRate = 90000)
    {
        Codec = codec;
        FormatID = formatId;
        ClockRate = clockRate;
    }

    public VideoCodecsEnum Codec { get; }

    public int FormatID { get; }

    public int ClockRate { get; }

    public override string ToString() => $"{FormatID} {Codec}/{ClockRate}";
}
