using System.Reflection;
using System.Text.Json.Nodes;
using CC4All.Server;
using IxroNor.Server;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Common.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Xunit;

namespace IxroNor.Tests.Agent.Services;

/// <summary>
/// The Agent's services as Program.RegisterServices registers them, pointed at the IxroNor stand-in server and, when
/// asked, the CC4All stand-in, all on 127.0.0.1.
/// </summary>
internal sealed class AgentServices : IAsyncDisposable
{
    private readonly WebApplication? _cc4All;

    private AgentServices(IxroNorServer server, WebApplication? cc4All, ServiceProvider provider)
    {
        Server = server;
        _cc4All = cc4All;
        Provider = provider;
    }

    public IxroNorServer Server { get; }

    public ServiceProvider Provider { get; }

    public ContactCentre Centre => Cc4AllServer.Centre(_cc4All!);

    public IEventAggregator Events => Get<IEventAggregator>();

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    public static async Task<AgentServices> StartAsync(bool withCc4All = false, Dictionary<string, string?>? settings = null)
    {
        var server = await IxroNorServer.StartAsync();
        var cc4All = withCc4All ? await Cc4AllServer.StartAsync() : null;
        var cc4AllUrl = cc4All != null ? Cc4AllServer.BaseUrl(cc4All) : "http://127.0.0.1:9";

        var overrides = new Dictionary<string, string?>
        {
            ["Serilog:MinimumLevel:Default"] = "Warning",
            ["JalvorixLogging:AppName"] = "IxroNor Agent",
            ["SignalR:HubName"] = server.HubName,
            ["CC4All:ApiVersion"] = "V2",
            ["CC4All:CallCenterApiUrl"] = cc4AllUrl + "/api",
            ["CC4All:SignalRUrl"] = cc4AllUrl + "/signalr",
            ["CC4All:SocketUrl"] = "http://127.0.0.1:9",
            ["CC4All:DtmfToneDelayMs"] = "1",
            ["Amplitude:Url"] = "http://127.0.0.1:9/",
            ["Amplitude:UploadingIntervalSecs"] = "1",
        };
        foreach (var (key, value) in settings ?? new())
        {
            overrides[key] = value;
        }

        var services = ProgramServices(overrides);
        // What reads the Windows registry or opens windows cannot run here: the application info is answered here
        // (as ApplicationInfoProvider gives it after start), desktop alerts are dropped, the window services are absent.
        services.AddSingleton<IApplicationInfoProvider>(new AppInfo(server.BaseUri));
        services.AddSingleton<IWpfNotificationsService, NotificationsFake>();
        services.AddSingleton<IDialogService>(_ => null!);
        services.AddSingleton<ILocationService>(_ => null!);
        services.AddSingleton<INotificationsService>(_ => null!);
        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IIxroNorClient>().SetServiceUrl(server.BaseUri);
        return new AgentServices(server, cc4All, provider);
    }

    /// <summary>
    /// The services as Program.RegisterServices registers them, from the Agent's own Settings/*.json beside the
    /// program, with <paramref name="overrides"/> in its optional Settings/settings.local.json (tests run one at a time).
    /// </summary>
    public static IServiceCollection ProgramServices(Dictionary<string, string?>? overrides = null)
    {
        var local = new JsonObject();
        foreach (var (key, value) in overrides ?? new())
        {
            var parts = key.Split(':');
            var node = parts[..^1].Aggregate(local, (parent, part) => (JsonObject)(parent[part] ??= new JsonObject()));
            node[parts[^1]] = value;
        }

        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Settings", "settings.local.json"), local.ToJsonString());

        var services = new ServiceCollection();
        typeof(Bootstrap).Assembly.GetType("Jalvorix.IxroNor.Agent.Program")!
            .GetMethod("RegisterServices", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, new object[] { services, false });
        return services;
    }

    /// <summary>Logs in to the IxroNor server with the user's credentials, as the login screen does.</summary>
    public async Task LogInAsync(string user)
    {
        // AuthenticationService.IxroNorAuthenticateAsync does this, and shows a message box when it fails (WPF).
        var login = await Get<IIxroNorClient>().AuthorizeByCredentialsAsync(user, user + "-pass");
        Assert.NotNull(login.Value);
        Get<IAuthenticationService>().AuthInfo = login.Value;
    }

    public async ValueTask DisposeAsync()
    {
        // As at logout: the hub connection is closed before the server stops (else its shutdown can wait 30 s for it).
        await Get<ISignalRService>().DestroyAsync();
        await Provider.DisposeAsync();
        await Server.DisposeAsync();
        if (_cc4All != null)
        {
            await _cc4All.DisposeAsync();
        }
    }

    /// <summary>What ApplicationInfoProvider holds after start (it reads the registry, so it cannot run here).</summary>
    public sealed class AppInfo(Uri serviceUrl) : IApplicationInfoProvider
    {
        public string AppName => "IxroNor Agent";
        public string Domain => "localhost";
        public Uri IxroNorUrl { get; } = serviceUrl;
        public string Version => "1.0.0.0";
        public string Architecture => "X64";
        public string OsVersion => Environment.OSVersion.VersionString;
        public string MachineName => Environment.MachineName;
        public string WindowsUserName => Environment.UserName;
        public string WindowsUserDomain => Environment.UserDomainName;
        public string AgentSip { get; set; } = "";
        public string DeploymentKey => "";
        public CCType CallCenterType { get; set; }
        public Task InitializeAsync() => Task.CompletedTask;
        public Task UpdateCallCenterTypeAsync() => Task.CompletedTask;
    }
}
