/*
 * Pairs a payload-free hang-up event with a failure event that carries a HangUpResult.
 */
using Prism.Events;
using Jalvorix.IxroNor.CC4All.Models.Enums;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class HangupCallEvent : PubSubEvent
{
}

public class HangupCallFailedEvent : PubSubEvent<HangUpResult>
{
}
