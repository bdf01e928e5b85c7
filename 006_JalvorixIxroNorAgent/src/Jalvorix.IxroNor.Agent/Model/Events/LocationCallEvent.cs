/*
 * Prism event publishing ResolvedLocationEventArgs, the lot, lane, call and station bundle.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class LocationCallEvent : PubSubEvent<ResolvedLocationEventArgs>
{
}
