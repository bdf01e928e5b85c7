/*
 * Prism event with no payload, used purely as a signal.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class EndCallEvent : PubSubEvent
{
}
