using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Extensions;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IxroNor.Tests.Video;

/// <summary>The services as the Agent's Program registers them for video: AddUtils, then AddMultiVideoStreaming,
/// with the Axxon client (the Agent's IxroNorClient) and the notifications (WPF) answered here.</summary>
public static class VideoTestServices
{
    public static ServiceProvider Build(IAxxonClient? axxonClient = null)
    {
        var services = new ServiceCollection();
        services.AddUtils(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Serilog:MinimumLevel:Default"] = "Warning" })
            .Build());
        services.AddSingleton<IAxxonClient>(axxonClient ?? new AxxonClientFake());
        services.AddSingleton<IWpfNotificationsService, NotificationsFake>();
        services.AddMultiVideoStreaming();
        return services.BuildServiceProvider();
    }
}

/// <summary>No Axxon back-end: the video tests that need one pass the Agent's IxroNorClient.</summary>
public class AxxonClientFake : IAxxonClient
{
    public Task<byte[]?> GetLivePreviewAsync(int domainId, string cameraId) => throw new NotSupportedException();

    public Task<string> GetLiveFeedUrlAsync(int domainId, string cameraId) => throw new NotSupportedException();

    public Task<string> GetArchiveFeedUrlAsync(int domainId, string cameraId, DateTime startDate, short speed) => throw new NotSupportedException();
}
