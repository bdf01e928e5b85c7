// Stand-in for Microsoft.Xaml.Behaviors.Wpf: EventTrigger, runs its actions, with the event's arguments as the
// parameter, each time the element it is attached to raises the event named EventName (a routed event such as
// Loaded or KeyDown, or any other event of the element). EventName defaults to Loaded.
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public class EventTrigger : TriggerBase
{
    public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
        nameof(EventName), typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnEventNameChanged));

    private EventInfo? _event;
    private Delegate? _handler;
    private object? _source;

    public EventTrigger()
    {
    }

    public EventTrigger(string eventName)
    {
        EventName = eventName;
    }

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        Subscribe();
    }

    protected override void OnDetaching()
    {
        Unsubscribe();
        base.OnDetaching();
    }

    private void Subscribe()
    {
        _source = AssociatedObject;
        if (_source == null || string.IsNullOrEmpty(EventName))
        {
            return;
        }

        _event = FindEvent(_source.GetType(), EventName)
            ?? throw new ArgumentException($"{_source.GetType().Name} has no event named {EventName}.");
        var method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;
        _handler = Delegate.CreateDelegate(_event.EventHandlerType!, this, method);
        _event.AddEventHandler(_source, _handler);
    }

    private void Unsubscribe()
    {
        if (_event != null && _handler != null && _source != null)
        {
            _event.RemoveEventHandler(_source, _handler);
        }

        _event = null;
        _handler = null;
        _source = null;
    }

    private static EventInfo? FindEvent(Type type, string name)
    {
        // the most derived declaration, so an event that hides an inherited one of the same name is the one found
        for (var current = type; current != null; current = current.BaseType)
        {
            var found = current.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private void OnEvent(object sender, EventArgs eventArgs)
    {
        InvokeActions(eventArgs);
    }

    private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var trigger = (EventTrigger)d;
        if (trigger.AssociatedObject != null)
        {
            trigger.Unsubscribe();
            trigger.Subscribe();
        }
    }
}
