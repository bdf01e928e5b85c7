/*
 * Prism event with a record pairing the latest InexEvent with a lane name string.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class UpdateInexLastEventDataEvent : PubSubEvent<UpdateInexLastEventDataEventArgs>
{
}

public record UpdateInexLastEventDataEventArgs(
    InexEvent LastEvent, string LaneName);
