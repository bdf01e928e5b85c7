/*
 * Payload-free Prism event; subscribers receive only the notification itself.
 */
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class CallServiceChanged : PubSubEvent
{
}
