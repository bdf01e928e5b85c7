// Stand-in for the CC4All contact-centre server: `dotnet run --project stubs/CC4All.Server [-- --port 21099]`.
using CC4All.Server;

var port = 21099;
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--port")
    {
        port = int.Parse(args[i + 1]);
    }
}

var app = await Cc4AllServer.StartAsync(port);
var url = Cc4AllServer.BaseUrl(app);
Console.WriteLine($"CC4All stand-in: CallCenterApiUrl {url}/api, SignalRUrl {url}/signalr; ring a call with POST {url}/sim/call");
await app.WaitForShutdownAsync();
