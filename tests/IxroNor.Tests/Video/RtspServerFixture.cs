using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp;

namespace IxroNor.Tests.Video;

/// <summary>
/// A local RTSP stream (rtsp_server.py: GStreamer's RTSP server, H.264 test pattern 320x240 at 10 fps) on a free
/// port of 127.0.0.1, for the life of the test class. Needs Debian's python3-gi, gir1.2-gst-rtsp-server-1.0 and the
/// GStreamer plugins, installed by .ci/run.
/// </summary>
public sealed class RtspServerFixture : IDisposable
{
    private readonly Process _server;

    public RtspServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var script = Path.Combine(AppContext.BaseDirectory, "Video", "rtsp_server.py");
        _server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{script}\" {Port}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        })!;
        var ready = _server.StandardOutput.ReadLineAsync();
        if (!ready.Wait(TimeSpan.FromSeconds(20)) || ready.Result != "ready")
        {
            _server.Kill();
            throw new InvalidOperationException("The RTSP test server did not start: " + _server.StandardError.ReadToEnd());
        }
    }

    public int Port { get; }

    /// <summary>The stream as the Agent maps a lane's RTSP camera (credentials are escaped into the URI).</summary>
    public RtspVideoStreamSetting Setting() => new()
    {
        Address = $"rtsp://127.0.0.1:{Port}/test",
        UserName = "lane cam",
        Password = "p@ss:word",
        Transport = RtspTransport.Tcp,
        LotId = 7,
        LotName = "Lot 7",
        LaneName = "Entry",
        CallId = "call-1",
        SaveVideo = true
    };

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit(5000);
        _server.Dispose();
    }
}
