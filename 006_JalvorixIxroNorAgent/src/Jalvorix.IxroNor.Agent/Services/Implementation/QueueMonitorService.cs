/*
 * Polls the call service for waiting media assigned to the agent and publishes the count through
 * the event aggregator. It does so every 10 seconds, or sooner when a CallsInQueueChanged event
 * forces a refresh. A long-running loop started by StartAsync waits on whichever comes first: the
 * delay, or a TaskCompletionSource renewed before each poll, which Force completes. StopAsync
 * completes that source and cancels the token to wake and end the loop.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.CC4All;
using Jalvorix.IxroNor.CC4All.Events;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class QueueMonitorService : IQueueMonitorService, IHostedService
{
    private const int CheckingIntervalMsec = 10000;

    private CancellationTokenSource? _cancellationTokenSource;
    private readonly ICallService _callService;
    private ILogger<ExternalDependenciesChecker> _logger;
    private IEventAggregator _eventAggregator;
    private SubscriptionToken _onCallsInQueueChanged;
    /// <summary>
    /// Renewed before each poll, so a Force during a fetch makes the following wait return at once
    /// and triggers another poll; a Force before the first renewal does nothing.
    /// </summary>
    private TaskCompletionSource<bool>? _forceTaskCompletedSource;

    public QueueMonitorService(ICallService callService, ILogger<ExternalDependenciesChecker> logger, IEventAggregator eventAggregator)
    {
        _callService = callService;
        _logger = logger;
        _eventAggregator = eventAggregator;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _onCallsInQueueChanged = _eventAggregator.GetEvent<CallsInQueueChanged>().Subscribe(callCount =>
        {
            _logger.LogDebug($"Call count changed {callCount}");

            Force();
        });

        _cancellationTokenSource = new CancellationTokenSource();

        Task.Factory.StartNew(DoWork, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _eventAggregator.GetEvent<CallsInQueueChanged>().Unsubscribe(_onCallsInQueueChanged);

        _forceTaskCompletedSource?.TrySetResult(false);
        _cancellationTokenSource?.Cancel();
        // Gives the loop time to see the cancellation before the token source is disposed.
        await Task.Delay(3000);

        _cancellationTokenSource?.Dispose();
    }

    public void Force()
    {
        _forceTaskCompletedSource?.TrySetResult(true);
    }

    private void BeginWaitingForce()
    {
        // RunContinuationsAsynchronously keeps Force, called from the event publisher, from
        // running the loop's continuation on the publisher's thread.
        _forceTaskCompletedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    private async Task DoWork()
    {
        while (!_cancellationTokenSource!.IsCancellationRequested)
        {
            try
            {
                BeginWaitingForce();

                var waitingCalls = await _callService.GetWaitingMediaByAgentAsync();

                // A null result is published as 0.
                _eventAggregator.GetEvent<CallsInQueueUpdateIU>().Publish(waitingCalls?.Count ?? 0);

                // WhenAny does not throw when the delay is cancelled, so the loop just wakes and
                // rechecks IsCancellationRequested.
                await Task.WhenAny(Task.Delay(CheckingIntervalMsec, _cancellationTokenSource.Token), _forceTaskCompletedSource.Task);
            }
            catch (Exception e)
            {
                // After a failure the loop waits the same interval, so a failing call service is
                // retried about every 10 seconds.
                _logger.LogError(e, "Getting calls queue failed.");

                await Task.WhenAny(Task.Delay(CheckingIntervalMsec, _cancellationTokenSource.Token), _forceTaskCompletedSource!.Task);
            }
        }
    }


}
