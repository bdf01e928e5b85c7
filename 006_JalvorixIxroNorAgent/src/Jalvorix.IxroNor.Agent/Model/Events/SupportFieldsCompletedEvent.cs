/*
 * Prism event whose arguments hold free-text notes and an integer audio quality, with no range
 * enforced here.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class SupportFieldsCompletedEvent : PubSubEvent<SupportFieldsCompletedEventArgs>
{
}

public class SupportFieldsCompletedEventArgs
{
    public string Notes { get; set; }
    public int AudioQuality { get; set; }
}
