/*
 * Pairs a payload-free request event with a result event carrying a success flag and a message.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events
{
    public class SoftResetEvent : PubSubEvent
    {
    }

    public class SoftResetResultEvent : PubSubEvent<(bool Success, string Message)>
    {
    }
}
