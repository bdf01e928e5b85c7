/*
 * Prism event publishing one Call instance as its whole payload.
 */
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class CallStartedEvent : PubSubEvent<Call>
{
}
