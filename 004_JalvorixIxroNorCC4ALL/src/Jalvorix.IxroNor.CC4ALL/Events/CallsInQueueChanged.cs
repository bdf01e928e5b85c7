/*
 * Prism pub/sub event whose subscribers receive an int payload.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.CC4All.Events
{
    public class CallsInQueueChanged : PubSubEvent<int>
    {
    }
}
