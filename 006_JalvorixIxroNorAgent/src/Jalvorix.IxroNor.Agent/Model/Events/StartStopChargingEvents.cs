/*
 * Defines payload-free start and stop events, each matched by a result event whose payload is a
 * tuple of a success flag and a message.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events
{
    public class StartChargingEvent : PubSubEvent
    {
    }

    public class StartChargingResultEvent : PubSubEvent<(bool Success, string Message)>
    {
    }

    public class StopChargingEvent : PubSubEvent
    {
    }

    public class StopChargingResultEvent : PubSubEvent<(bool Success, string Message)>
    {
    }

}
