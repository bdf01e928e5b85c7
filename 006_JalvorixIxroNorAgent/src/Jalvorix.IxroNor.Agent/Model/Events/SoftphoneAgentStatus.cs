/*
 * Defines two Prism events sharing SoftphoneAgentStatus from the softphone messages namespace, one
 * for change requests and one for changes.
 */
using Prism.Events;
using Jalvorix.IxroNor.Agent.Softphone.Messages;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class SoftphoneAgentStatusChangeRequestEvent : PubSubEvent<SoftphoneAgentStatus>
{
}

public class SoftphoneAgentStatusChangedEvent : PubSubEvent<SoftphoneAgentStatus>
{
}
