/*
 * Periodically checks, in order, internet reachability, the call-center presence service and the
 * IxroNor API, and publishes a PingEvent saying which of them is reachable. Start must run before
 * anything else: it seeds the network flag, creates the reset event and the presence subscription,
 * hooks system network changes, and launches the Job loop. Each round, Job resets the event,
 * requests presence, and waits for the CurrentPresenceLoaded subscriber to set the event. The
 * network flag is shared between the NetworkAvailabilityChanged handler and the loop. Dispose
 * unhooks the handler and the subscription and cancels the loop.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class ExternalDependenciesChecker : IExternalDependenciesChecker, IDisposable
    {
        /// <summary>
        /// How long a round blocks waiting for presence data after requesting it.
        /// </summary>
        private const int CurrentPresenceWaitTimeoutMsec = 30000;
        /// <summary>
        /// Pause after every round, including failed ones, so rounds start at least 30 s apart.
        /// </summary>
        private const int CheckingIntervalMsec = 30000;
        private readonly ICallService _callService;
        private readonly IIxroNorClient _ixroNorClient;
        private bool disposedValue;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _task;
        private ILogger<ExternalDependenciesChecker> _logger;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Written by the network-change handler on a system thread and read by the loop thread.
        /// </summary>
        private bool _isNetworkAvailable = true;
        private SubscriptionToken _onCurrentPresenceLoaded;
        /// <summary>
        /// Set only by the subscriber when non-null presence arrives, and reset before each
        /// request, so a wait succeeds only on a reply from the current round.
        /// </summary>
        private ManualResetEvent _waitCurrentPresenceLoaded;

        public ExternalDependenciesChecker(
            ICallService callService,
            IIxroNorClient ixroNorClient,
            ILogger<ExternalDependenciesChecker> logger,
            IEventAggregator eventAggregator)
        {
            _callService = callService;
            _ixroNorClient = ixroNorClient;
            _logger = logger;
            _eventAggregator = eventAggregator;
        }

        public void Start()
        {
            _isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable() && IsConnectionAvailable();

            _waitCurrentPresenceLoaded = new ManualResetEvent(false);
            // The token is kept so Dispose can unsubscribe. A null payload does not set the event,
            // so that round times out as unavailable.
            _onCurrentPresenceLoaded = _eventAggregator.GetEvent<CurrentPresenceLoaded>().Subscribe((presenceData) =>
            {
                _logger.LogDebug("Presence data recieved: {@PresenceData}", presenceData);
                if (presenceData != null)
                {
                    _waitCurrentPresenceLoaded.Set();
                }
            });

            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            _cancellationTokenSource = new CancellationTokenSource();
            // Job blocks in WaitOne, so LongRunning asks for a dedicated thread. Cancellation is
            // detected by the loop condition, not by the token passed here.
            _task = Task.Factory.StartNew(Job, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Opening the response stream is enough to count as connected. Any exception, such as DNS
        /// or HTTP failure, is logged and yields false.
        /// </summary>
        public bool IsConnectionAvailable()
        {
            try
            {
                using (var client = new WebClient())
                    using (var stream = client.OpenRead("http://www.google.com/"))
                        return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Windows connection checking failed.");
                return false;
            }
        }

        /// <summary>
        /// Publishes right away instead of waiting for the next round. The API flags are reported
        /// true because they are not checked here.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _isNetworkAvailable = e.IsAvailable;
            _logger.LogDebug("Network is " + (_isNetworkAvailable ? "available" : "not available"));
            _eventAggregator.GetEvent<PingEvent>().Publish(new PingData
            {
                IsNetworkAvailable = _isNetworkAvailable && IsConnectionAvailable(),
                IsCallCenterApiAvailable = true,
                IsIxroNorApiAvailable = true
            });
        }

        private async Task Job()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Short-circuits, so no HTTP request is made while the system reports the
                    // network as down.
                    if (!_isNetworkAvailable || !IsConnectionAvailable())
                    {
                        _eventAggregator.GetEvent<PingEvent>().Publish(new PingData
                        {
                            IsNetworkAvailable = false,
                            IsIxroNorApiAvailable = true,
                            IsCallCenterApiAvailable = true
                        });

                        // Each failure is raised as an exception to end the round early. The catch
                        // below logs it, and later checks are skipped.
                        throw new Exception("Your internet connection appears to be too weak. Please check your network.");
                    }

                    _logger.LogDebug("Network is available.");

                    // Without this reset, a signal left from an earlier round would satisfy the
                    // wait immediately.
                    _waitCurrentPresenceLoaded.Reset();
                    await _callService.GetCurrentPresenceAsync();
                    // Blocks this thread for up to CurrentPresenceWaitTimeoutMsec milliseconds.
                    if (!_waitCurrentPresenceLoaded.WaitOne(CurrentPresenceWaitTimeoutMsec))
                    {
                        _eventAggregator.GetEvent<PingEvent>().Publish(new PingData
                        {
                            IsCallCenterApiAvailable = false,
                            IsIxroNorApiAvailable = true,
                            IsNetworkAvailable = true,
                        });

                        throw new Exception("CC4ALL service is temporarily unavailable. Please stay connected while we try to re-establish the connection.");
                    }

                    _logger.LogDebug("CC4ALL service is available.");

                    if (!await _ixroNorClient.IsServiceRunning())
                    {
                        _eventAggregator.GetEvent<PingEvent>().Publish(new PingData
                        {
                            IsIxroNorApiAvailable = false,
                            IsNetworkAvailable = true,
                            IsCallCenterApiAvailable = true
                        });

                        throw new Exception("IxroNor is temporarily unavailable. Please stay connected, we will be back soon.");
                    }

                    _logger.LogDebug("IxroNor API is available.");
                    // Reached only when all three checks passed.
                    _eventAggregator.GetEvent<PingEvent>().Publish(new PingData
                    {
                        IsIxroNorApiAvailable = true,
                        IsCallCenterApiAvailable = true,
                        IsNetworkAvailable = true
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Dependencies checker encountered errors.");
                }
                finally
                {
                    // The delay takes no token, so after Dispose the loop can keep running for up
                    // to one more interval before it sees the cancellation.
                    await Task.Delay(CheckingIntervalMsec);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                    // Cancel only raises the flag that the loop checks. The running task is not
                    // awaited.
                    _cancellationTokenSource?.Cancel();

                    _waitCurrentPresenceLoaded?.Dispose();
                    _eventAggregator.GetEvent<CurrentPresenceLoaded>().Unsubscribe(_onCurrentPresenceLoaded);
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
