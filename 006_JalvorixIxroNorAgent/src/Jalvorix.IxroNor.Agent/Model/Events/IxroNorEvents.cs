/*
 * Prism event whose arguments carry a single ServiceUrl string to subscribers.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;


public class IxroNorServiceUrlChangedEvent : PubSubEvent<IxroNorServiceUrlChangedEventArgs>
{
}

public class IxroNorServiceUrlChangedEventArgs
{
    public string ServiceUrl { get; set; }
}
