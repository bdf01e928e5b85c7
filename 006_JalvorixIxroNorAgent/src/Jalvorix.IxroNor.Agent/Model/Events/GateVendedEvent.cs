/*
 * Prism event whose entire payload is a single boolean flag.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class GateVendedEvent : PubSubEvent<bool>
{
}
