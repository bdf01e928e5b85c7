// Stand-in for Prism.Core's Prism.Events (the Prism package is not served here): an event aggregator
// whose events deliver Publish to every live subscription, honour a filter and stop on Unsubscribe.
namespace Prism.Events;

public enum ThreadOption
{
    PublisherThread,
    UIThread,
    BackgroundThread
}

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEventType), out var existing))
            {
                existing = new TEventType();
                _events[typeof(TEventType)] = existing;
            }

            return (TEventType)existing;
        }
    }
}

public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
{
    private readonly Guid _token = Guid.NewGuid();
    private Action<SubscriptionToken>? _unsubscribe;

    public SubscriptionToken(Action<SubscriptionToken> unsubscribe)
    {
        _unsubscribe = unsubscribe;
    }

    public bool Equals(SubscriptionToken? other) => other is not null && _token == other._token;

    public override bool Equals(object? obj) => obj is SubscriptionToken other && Equals(other);

    public override int GetHashCode() => _token.GetHashCode();

    public void Dispose()
    {
        _unsubscribe?.Invoke(this);
        _unsubscribe = null;
    }
}

public abstract class EventBase
{
    // Subscribers are held strongly whatever keepSubscriberReferenceAlive says: a subscription lives until it is removed.
    private readonly List<(SubscriptionToken Token, Delegate Action, Action<object?> Invoke)> _subscriptions = new();

    protected SubscriptionToken InternalSubscribe(Delegate action, Action<object?> invoke)
    {
        ArgumentNullException.ThrowIfNull(action);
        var token = new SubscriptionToken(Unsubscribe);
        lock (_subscriptions)
        {
            _subscriptions.Add((token, action, invoke));
        }

        return token;
    }

    protected void InternalPublish(object? payload)
    {
        List<(SubscriptionToken Token, Delegate Action, Action<object?> Invoke)> live;
        lock (_subscriptions)
        {
            live = _subscriptions.ToList();
        }

        foreach (var subscription in live)
        {
            subscription.Invoke(payload);
        }
    }

    protected void InternalUnsubscribe(Delegate action)
    {
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => s.Action.Equals(action));
        }
    }

    public virtual void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }
    }

    public virtual bool Contains(SubscriptionToken token)
    {
        lock (_subscriptions)
        {
            return _subscriptions.Any(s => s.Token.Equals(token));
        }
    }
}

public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread, false);

    public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) =>
        Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

    public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
        InternalSubscribe(action, _ => action());

    public virtual void Publish() => InternalPublish(null);

    public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false, null);

    public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) =>
        Subscribe(action, ThreadOption.PublisherThread, false, filter);

    public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) =>
        Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) =>
        Subscribe(action, threadOption, false, null);

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
        Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

    public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive,
        Predicate<TPayload>? filter) =>
        InternalSubscribe(action, payload =>
        {
            if (filter == null || filter((TPayload)payload!))
            {
                action((TPayload)payload!);
            }
        });

    public virtual void Publish(TPayload payload) => InternalPublish(payload);

    public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
}
