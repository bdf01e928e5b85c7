// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Interaction, the attached Behaviors and Triggers collections of an
// element (created on first use, attached to that element).
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
        "BehaviorsStore", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

    private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
        "TriggersStore", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
        }

        return behaviors;
    }

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        if (obj.GetValue(TriggersProperty) is not TriggerCollection triggers)
        {
            triggers = new TriggerCollection();
            obj.SetValue(TriggersProperty, triggers);
        }

        return triggers;
    }

    private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (e.OldValue as IAttachedObject)?.Detach();
        (e.NewValue as IAttachedObject)?.Attach(d);
    }
}
