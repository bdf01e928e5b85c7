using Prism.Events;

namespace Jalvorix.IxroNor.CC4All.Events
{
    /// <summary>
    /// This event only for Inventory update callback
    /// </summary>
    public class CallsInQueueUpdateIU : PubSubEvent<int>
    {
    }
}
