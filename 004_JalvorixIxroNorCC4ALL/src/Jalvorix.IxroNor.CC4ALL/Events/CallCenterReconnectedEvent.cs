/*
 * Prism pub/sub event with no payload, only the notification itself.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.CC4All.Events
{
    public class CallCenterReconnectedEvent : PubSubEvent
    {
    }
}
