/*
 * Queues analytics events in memory and uploads them to Amplitude in batches from a background
 * loop that the constructor starts. Tracking calls only enqueue; each pass of the loop waits an
 * interval, converts up to BatchSize queued items into AmplitudeEvent objects and posts them. User
 * properties and the IP address are built once and reused. DisposeAsync returns only after the
 * queue has drained.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Jalvorix.IxroNor.Agent.Settings;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Analytics
{
    internal class AmplitudeAnalyticsTrackerService : IAnalyticsTrackerService, IAsyncDisposable
    {
        private readonly AmplitudeSettings _settings;
        private readonly ILogger<AmplitudeAnalyticsTrackerService> _logger;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly AmplitudeHttpClient _httpClient;
        private readonly Func<AnalyticsData> _analyticsDataFactory;
        private Task _workerTask;
        private readonly int _uploadingInterval;
        private readonly CancellationTokenSource _cts = new();
        private readonly ConcurrentQueue<(AnalyticsEventType type, object data, DateTime timestampt)> _eventsQueue = new();
        private string? _userId;
        private readonly Lazy<Dictionary<string, string>> _userProperties;
        private IPAddress? _ipAddress;

        public AmplitudeAnalyticsTrackerService(
            IOptions<AmplitudeSettings> settings,
            ILogger<AmplitudeAnalyticsTrackerService> logger,
            IApplicationInfoProvider appInfoProvider,
            AmplitudeHttpClient httpClient,
            Func<AnalyticsData> analyticsDataFactory)
        {
            _settings = settings.Value;
            _logger = logger;
            _appInfoProvider = appInfoProvider;
            _httpClient = httpClient;
            _analyticsDataFactory = analyticsDataFactory;
            // Settings give seconds and Task.Delay takes milliseconds, e.g. 5 becomes 5000.
            _uploadingInterval = _settings.UploadingIntervalSecs * 1000;
            // Built on first use, after which the same dictionary is attached to every event, so
            // the "name" key added at login appears on all later events.
            _userProperties = new Lazy<Dictionary<string, string>>(() => new()
            {
                { "customer", _appInfoProvider.Domain },
                { "machine_name", _appInfoProvider.MachineName },
                { "windows_user", _appInfoProvider.WindowsUserName },
                { "agent_version", _appInfoProvider.Version },
            });
            _workerTask = Task.Run(WorkerAsync);
        }

        public void TrackEvent(AnalyticsEventType type, object? data = null)
        {
            // Without data, the factory snapshots the current call at enqueue time; the timestamp
            // is also taken now, not when the batch is sent.
            _eventsQueue.Enqueue((type, data ?? _analyticsDataFactory(), DateTime.UtcNow));
        }

        public void TrackLoggedInEvent(string userId)
        {
            // Later events use this id as user_id; before login CreateEvent falls back to the
            // Windows user name.
            _userId = userId;
            _userProperties.Value["name"] = userId;
            TrackEvent(AnalyticsEventType.LogIn);
        }

        public async ValueTask DisposeAsync()
        {
            _cts.Cancel();
            await _workerTask;
        }

        private async Task WorkerAsync()
        {
            while (true)
            {
                // Exits only when cancelled and the queue is empty, so after DisposeAsync the loop
                // keeps posting batches until the queue drains.
                if (_cts.IsCancellationRequested && _eventsQueue.Count == 0)
                {
                    break;
                }

                // The delay ignores the token, so disposal waits out the current interval before
                // the last batch goes.
                await Task.Delay(_uploadingInterval);

                var events = new List<AmplitudeEvent>();
                // Takes at most BatchSize events per pass, e.g. 250 queued with BatchSize 100 go
                // out as 100, 100 and 50 over three intervals.
                for (var i = 0; i < _settings.BatchSize; i++)
                {
                    if (!_eventsQueue.TryDequeue(out var @event))
                    {
                        break;
                    }

                    events.Add(CreateEvent(@event.type, @event.data, @event.timestampt));
                }

                try
                {
                    if (events.Count > 0)
                    {
                        await _httpClient.PostEvents(_settings.ApiKey, events);
                    }
                }
                catch (Exception ex)
                {
                    // A failed post is only logged; its dequeued events are not put back, so they
                    // are dropped.
                    _logger.LogError(ex, "Error sendings Amplitude analytic events.");
                }
            }
        }

        private AmplitudeEvent CreateEvent(AnalyticsEventType type, object data, DateTime timestampt)
        {
            // user_id falls back to the Windows user; device_id joins machine and Windows user
            // with "--", e.g. "HOST--USER".
            return new AmplitudeEvent
                (
                    _userId ?? _appInfoProvider.WindowsUserName,
                    _appInfoProvider.MachineName + "--" + _appInfoProvider.WindowsUserName,
                    type.Name,
                    timestampt
                )
            {
                UserProperties = _userProperties.Value,
                EventProperties = data,

                AppVersion = _appInfoProvider.Version,
                OsName = "Windows",
                Platform = _appInfoProvider.Architecture,
                OsVersion = _appInfoProvider.OsVersion,
                IP = GetIPAddress()?.ToString(),
                Language = CultureInfo.CurrentCulture.Name,
            };
        }

        private IPAddress? GetIPAddress()
        {
            // Only a found address is cached; null results are not, so the lookup repeats on later
            // events.
            if (_ipAddress != null)
            {
                return _ipAddress;
            }

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return null;
            }

            // Resolves the local host name and keeps its first IPv4 address; IPv6 entries are
            // skipped.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            return _ipAddress = host
                .AddressList
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
