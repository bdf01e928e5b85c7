/*
 * Wires the multi-stream video feature into dependency injection and sets FFmpeg's global options.
 * It registers the preview item factories, the builder, the device, WebRTC and window factories,
 * and a single shared MultiVideoStreamService. It also points FFMpegCore at its binaries, which
 * must happen before any FFmpeg call runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp;
using Jalvorix.IxroNor.MultiVideoStream.Dvr;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

namespace Jalvorix.IxroNor.MultiVideoStream.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddMultiVideoStreaming(this IServiceCollection services)
    {
        // Register preview item factory
        services.AddTransient<IPreviewItemFactory, RtspPreviewItemFactory>();
        // All four factories share one interface, so resolving IEnumerable<IPreviewItemFactory>
        // yields all of them in this order, while resolving a single IPreviewItemFactory yields
        // the last one registered.
        services.AddTransient<IPreviewItemFactory, DvrPreviewItemFactory>();
        services.AddTransient<IPreviewItemFactory, AxxonPreviewItemFactory>();
        services.AddTransient<IPreviewItemFactory, WebRtcPreviewItemFactory>();

        // Builder
        services.AddTransient<PreviewItemBuilder>();

        // Register dvr device factory
        services.AddTransient<IDvrDeviceFactory, DvrDeviceFactory>();

        // Register WebRTC manager factory
        services.AddTransient<IWebRtcManagerFactory, WebRtcManagerFactory>();

        // Register multi video stream window factory
        services.AddTransient<IMultiVideoStreamWindowFactory, MultiVideoStreamWindowFactory>();

        // Register multi video stream service
        services.AddSingleton<MultiVideoStreamService>();

        // Configure global FFmpeg options
        FFMpegCore.GlobalFFOptions.Configure(
            options => { options.BinaryFolder = "ffmpeg"; });
    }
}
