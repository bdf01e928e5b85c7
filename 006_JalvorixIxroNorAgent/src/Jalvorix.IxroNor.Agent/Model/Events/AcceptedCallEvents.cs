using Prism.Events;
using Jalvorix.IxroNor.Agent.Util;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class AcceptedCallStartedEvent : PubSubEvent<(ResolvedLocationEventArgs LocationResolveEventArgs, Call Call)>
{
}
