using FFMpegCore;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace IxroNor.Tests.Video;

public class RtspVideoTests : IClassFixture<RtspServerFixture>
{
    private const int Width = 320;
    private const int Height = 240;
    private readonly RtspServerFixture _server;

    public RtspVideoTests(RtspServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task Preview_provider_grabs_a_320x180_png_thumbnail_from_the_camera()
    {
        var setting = _server.Setting();
        var preview = new RtspPreviewProvider(NullLogger<RtspPreviewProvider>.Instance, setting);

        var png = await preview.GetPreviewBytesAsync();

        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        Assert.Equal(320, ReadBigEndian(png, 16));
        Assert.Equal(180, ReadBigEndian(png, 20));
    }

    [Fact]
    public async Task Preview_of_an_unreachable_camera_is_empty()
    {
        var setting = _server.Setting();
        setting.Address = "127.0.0.1:1/none";

        Assert.Empty(await new RtspPreviewProvider(NullLogger<RtspPreviewProvider>.Instance, setting).GetPreviewBytesAsync());
    }

    [Fact]
    public async Task Reader_delivers_rgb_frames_of_the_stream()
    {
        using var reader = new RtspReader(_server.Setting().GetEncodedUri(), RtspTransport.Tcp, Width, Height);
        var frames = 0;
        var received = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        reader.OnFrameRecieved += (_, frame) =>
        {
            if (++frames == 3)
            {
                received.TrySetResult(frame[..(Width * Height * 3)]);
            }
        };

        reader.Start();
        var frame = await received.Task.WaitAsync(TimeSpan.FromSeconds(30));
        reader.Stop();

        // The test pattern's colour bars: the frame is neither blank nor one colour.
        Assert.True(frame.Distinct().Count() > 8);
    }

    [Fact]
    public async Task Recorder_writes_a_playable_mp4_of_the_frames_read()
    {
        // The Agent's working directory need not be its program folder: record from another one.
        var workDir = Directory.CreateTempSubdirectory("ixronor-rtsp-").FullName;
        var previousDir = Environment.CurrentDirectory;
        Environment.CurrentDirectory = workDir;
        try
        {
            var target = Path.Combine(workDir, "evidence.mp4");
            using (var reader = new RtspReader(_server.Setting().GetEncodedUri(), RtspTransport.Tcp, Width, Height))
            using (var recorder = new RtspRecorder(Width, Height, "rgb24"))
            {
                var frames = 0;
                var enough = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                reader.OnFrameRecieved += (_, frame) =>
                {
                    if (enough.Task.IsCompleted)
                    {
                        return;
                    }

                    recorder.AddFrame(frame);
                    if (++frames == 20)
                    {
                        enough.TrySetResult();
                    }
                };

                reader.Start();
                await enough.Task.WaitAsync(TimeSpan.FromSeconds(30));
                reader.Stop();

                await using var file = File.OpenWrite(target);
                await recorder.RecordAsync(file);
            }

            var media = await FFProbe.AnalyseAsync(target);
            Assert.NotNull(media.PrimaryVideoStream);
            Assert.Equal(Width, media.PrimaryVideoStream!.Width);
            Assert.Equal(Height, media.PrimaryVideoStream.Height);
            Assert.True(media.Duration > TimeSpan.Zero);
        }
        finally
        {
            Environment.CurrentDirectory = previousDir;
            Directory.Delete(workDir, true);
        }
    }

    private static int ReadBigEndian(byte[] bytes, int offset) =>
        bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
}
