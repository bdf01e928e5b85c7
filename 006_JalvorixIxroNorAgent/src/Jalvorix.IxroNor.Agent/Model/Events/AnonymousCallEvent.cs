using Prism.Events;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Util;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class AnonymousCallEvent : PubSubEvent<Call>
{
}
