using System.Text;
using CC4All.Server;
using Jalvorix.IxroNor.Agent.Utils.Extensions;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using RestSharp;
using Xunit;

namespace IxroNor.Tests.CC4All;

/// <summary>
/// The CC4All part of the Agent as its Program registers it (AddUtils, AddCc4All, a RestClient), pointed at the
/// CC4All stand-in server (REST and hub) or at the classic Socket.IO stand-in, all on 127.0.0.1.
/// </summary>
internal sealed class Cc4AllHarness : IAsyncDisposable
{
    public const string DeploymentKey = "ixronor-tenant";

    private Cc4AllHarness(ServiceProvider provider, WebApplication? server)
    {
        Provider = provider;
        Server = server;
    }

    public ServiceProvider Provider { get; }
    public WebApplication? Server { get; }
    public ContactCentre Centre => Cc4AllServer.Centre(Server!);
    public IEventAggregator Events => Provider.GetRequiredService<IEventAggregator>();

    /// <summary>An Azure AD id token as the Agent's login hands it over (only its shape and "tid" are read).</summary>
    public static string AzureToken { get; } = string.Join('.',
        B64("{\"alg\":\"none\"}"), B64("{\"tid\":\"0a1b2c3d-0000-4000-8000-00000000aaaa\",\"name\":\"Agent One\"}"), "");

    public static async Task<Cc4AllHarness> StartAsync(string apiVersion)
    {
        var server = await Cc4AllServer.StartAsync();
        var url = Cc4AllServer.BaseUrl(server);
        return new Cc4AllHarness(BuildProvider(apiVersion, url + "/api", url + "/signalr", "http://127.0.0.1:9"), server);
    }

    public static Cc4AllHarness ForSocket(string socketUrl)
        => new(BuildProvider("V1", "http://127.0.0.1:9/api", "http://127.0.0.1:9/signalr", socketUrl), null);

    private static ServiceProvider BuildProvider(string apiVersion, string apiUrl, string signalRUrl, string socketUrl)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["JalvorixLogging:AppName"] = "IxroNor Agent",
            ["Serilog:MinimumLevel:Default"] = "Warning",
            ["CC4All:ApiVersion"] = apiVersion,
            ["CC4All:CallCenterApiUrl"] = apiUrl,
            ["CC4All:SignalRUrl"] = signalRUrl,
            ["CC4All:SocketUrl"] = socketUrl,
            ["CC4All:SocketIoTimeoutSeconds"] = "10",
            ["CC4All:DtmfToneDelayMs"] = "1",
        }).Build();

        var services = new ServiceCollection();
        services.AddUtils(configuration);
        services.AddCc4All(configuration);
        services.AddTransient(_ => new RestClient());
        return services.BuildServiceProvider();
    }

    /// <summary>Waits until the hub client has joined the agent's room, so pushed notifications reach it.</summary>
    public async Task JoinedAsync(string room)
    {
        for (var i = 0; i < 150 && !Centre.JoinedRooms.ContainsKey(room); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(Centre.JoinedRooms.ContainsKey(room), "the hub client never joined " + room);
    }

    public async ValueTask DisposeAsync()
    {
        if (Server != null)
        {
            await Provider.GetRequiredService<ICc4AllExtendedService>().StopAsync();
        }

        await Provider.DisposeAsync();
        if (Server != null)
        {
            await Server.DisposeAsync();
        }
    }

    private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
