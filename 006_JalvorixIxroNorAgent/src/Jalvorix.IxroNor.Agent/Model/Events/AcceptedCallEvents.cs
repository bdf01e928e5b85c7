/*
 * Prism event publishing a named tuple that pairs resolved-location arguments with a Call.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class AcceptedCallStartedEvent : PubSubEvent<(ResolvedLocationEventArgs LocationResolveEventArgs, Call Call)>
{
}
