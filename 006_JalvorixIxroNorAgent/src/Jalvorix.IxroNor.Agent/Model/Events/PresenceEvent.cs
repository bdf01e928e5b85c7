/*
 * Prism event whose arguments pair a Presence value from the Utils enums with free-text notes.
 */
using Prism.Events;
using Jalvorix.IxroNor.Agent.Utils.Enums;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class ChangePresenceEvent : PubSubEvent<PresenceEventArgs>
{
}

public class PresenceEventArgs
{
    public Presence Presence { get; set; }
    public string Notes { get; set; }
}
