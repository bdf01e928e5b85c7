/*
 * Grabs a single still frame from an RTSP stream with FFmpeg, through FFMpegCore, and returns it
 * as PNG bytes for a thumbnail. Invalid settings and any FFmpeg failure both yield an empty array
 * instead of an exception. `PreviewItemViewModel` treats an empty array as "preview not
 * available".
 */
using FFMpegCore;
using FFMpegCore.Pipes;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

public class RtspPreviewProvider : IPreviewProvider
{
    private readonly ILogger<RtspPreviewProvider> _logger;
    private readonly RtspVideoStreamSetting _settings;

    public RtspPreviewProvider(ILogger<RtspPreviewProvider> logger, RtspVideoStreamSetting settings)
    {
        _logger = logger;
        _settings = settings;
    }

    public VideoStreamSettingBase Setting => _settings;

    public async Task<byte[]> GetPreviewBytesAsync()
    {
        // Invalid settings never start FFmpeg.
        if (!_settings.IsValid)
        {
            _logger.LogWarning("Invalid RTSP settings: {Settings}", _settings);
            return [];
        }

        _logger.LogInformation("Extracting preview frame from RTSP stream: {Address}", _settings.Address);

        try
        {
            using var memoryStream = new MemoryStream();

            await FFMpegArguments
                .FromUrlInput(_settings.GetEncodedUri(), options =>
                {
                    // The configured transport is passed to FFmpeg, which uses it for the RTSP
                    // session. Any value other than Tcp falls back to UDP.
                    options.WithCustomArgument(_settings.Transport == RtspTransport.Tcp 
                            ? "-rtsp_transport tcp" 
                            : "-rtsp_transport udp");
                    // FFmpeg's RTSP socket timeout, given in microseconds, so a stream that does
                    // not answer fails after about five seconds.
                    options.WithCustomArgument("-timeout 5000000");
                })
                .OutputToPipe(new StreamPipeSink(memoryStream), options =>
                {
                    // Stops after one frame, encodes it as a PNG image and scales it to 320×180
                    // pixels.
                    options.WithFrameOutputCount(1)
                        .ForceFormat("image2")
                        .WithVideoCodec("png")
                        .Resize(320,180);
                })
                .ProcessAsynchronously();

            _logger.LogInformation("Frame extracted successfully, length: {Length} bytes", memoryStream.Length);
            
            // The frame is written into the memory stream through the pipe sink, so its contents
            // are the complete PNG once the process has finished.
            return memoryStream.ToArray();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to extract RTSP preview frame.");
            // Errors are logged and swallowed, so the caller shows its placeholder image.
            return [];
        }
    }
}
