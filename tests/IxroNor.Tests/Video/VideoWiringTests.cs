using IxroNor.Tests.Agent.Client;
using Jalvorix.IxroNor.Agent.DataAccess.Implementation;
using Jalvorix.IxroNor.MultiVideoStream;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.Axxon.ViewModel;
using Jalvorix.IxroNor.MultiVideoStream.Dvr;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace IxroNor.Tests.Video;

public class VideoWiringTests(IxroNorClientFixture f) : IClassFixture<IxroNorClientFixture>
{
    private class UnknownCameraSetting : VideoStreamSettingBase
    {
    }

    [Fact]
    public void Each_kind_of_camera_gets_its_own_preview_factory_and_an_unknown_kind_none()
    {
        // PreviewItemBuilder takes the first registered factory that can handle the setting; the item it then makes
        // is a WPF view-model, so here the choice is checked on the registered factories themselves.
        using var provider = VideoTestServices.Build();
        var factories = provider.GetServices<IPreviewItemFactory>().ToList();
        var expected = new Dictionary<VideoStreamSettingBase, Type>
        {
            [new RtspVideoStreamSetting()] = typeof(RtspPreviewItemFactory),
            [new DvrVideoStreamSetting()] = typeof(DvrPreviewItemFactory),
            [new AxxonVideoStreamSetting()] = typeof(AxxonPreviewItemFactory),
            [new WebRtcVideoStreamSetting()] = typeof(WebRtcPreviewItemFactory),
        };

        foreach (var (setting, factoryType) in expected)
        {
            Assert.IsType(factoryType, Assert.Single(factories, f => f.CanHandle(setting)));
        }

        Assert.Null(provider.GetRequiredService<PreviewItemBuilder>().Build(new UnknownCameraSetting(), ThumbnailControlSize.Small));
    }

    [Fact]
    public void Dvr_device_factory_picks_the_device_by_manufacturer()
    {
        using var provider = VideoTestServices.Build();
        var factory = provider.GetRequiredService<IDvrDeviceFactory>();
        DvrVideoStreamSetting Dvr(string? manufacturer) => new()
        {
            Manufacturer = manufacturer, WebIp = "127.0.0.1", Port = 37777, UserName = "admin", Password = "secret"
        };

        Assert.IsType<Dahua>(factory.CreateDevice(Dvr("dahua")));
        Assert.IsType<Dahua>(factory.CreateDevice(Dvr(null)));
        Assert.IsType<Speco>(factory.CreateDevice(Dvr("Speco")));
        Assert.Null(factory.CreateDevice(Dvr("Hikvision")));
        Assert.Null(factory.CreateDevice(new DvrVideoStreamSetting { Manufacturer = "DAHUA", WebIp = "127.0.0.1" }));
    }

    [Fact]
    public async Task Axxon_preview_and_live_feed_come_from_the_back_end_through_the_agents_client()
    {
        var client = f.Get<IxroNorClient>();
        using var provider = VideoTestServices.Build(client);
        var setting = new AxxonVideoStreamSetting { DomainId = 5, CameraId = "cam-1" };
        var previewProvider = new AxxonPreviewProvider(NullLogger<AxxonPreviewProvider>.Instance, setting, client);
        var liveView = new AxxonVideoControlViewModel(
            provider.GetRequiredService<ILogger<AxxonVideoControlViewModel>>(),
            provider.GetRequiredService<Jalvorix.IxroNor.Agent.Utils.IWpfNotificationsService>(),
            null!,
            client) { Setting = setting };

        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await previewProvider.GetPreviewBytesAsync()).Take(4));
        await liveView.StartCameraAsync();
        Assert.EndsWith("/feeds/axxon/5/cam-1/live", liveView.FeedUrl);
        Assert.NotNull(f.Server.LastRequest("/api/Axxon/Domains/5/Cameras/cam-1/LivePreview"));
    }
}
