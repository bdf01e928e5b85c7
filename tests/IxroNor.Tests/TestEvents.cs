using Jalvorix.IxroNor.Agent.Utils;
using Prism.Events;

namespace IxroNor.Tests;

public static class TestEvents
{
    /// <summary>Waits for the next <typeparamref name="TEvent"/> whose payload passes <paramref name="match"/>.</summary>
    public static Task<T> Next<TEvent, T>(this IEventAggregator events, Func<T, bool>? match = null) where TEvent : PubSubEvent<T>, new()
    {
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        events.GetEvent<TEvent>().Subscribe(p =>
        {
            if (match == null || match(p))
            {
                received.TrySetResult(p);
            }
        }, true);
        return received.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }
}

/// <summary>Desktop alerts are windows: the messages are kept here instead.</summary>
public class NotificationsFake : IWpfNotificationsService
{
    public List<string> Errors { get; } = new();

    public void Success(string message) { }
    public void SuccessGlobal(string message) { }
    public void Info(string message) { }
    public void InfoGlobal(string message) { }
    public void Warning(string message) { }
    public void WarningGlobal(string message) { }
    public void Error(string message) => Errors.Add(message);
    public void ErrorGlobal(string message) => Errors.Add(message);
}
