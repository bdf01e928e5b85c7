/*
 * Prism event that hands one AgentStatistic object to its subscribers.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class UpdateStatisticEvent : PubSubEvent<AgentStatistic>
{
}
