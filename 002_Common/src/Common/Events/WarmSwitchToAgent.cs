/*
 * Prism pub-sub event, identified by this class, delivering an ICallInfo.
 */
using Prism.Events;
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Common.Events
{
    public class WarmSwitchToAgent : PubSubEvent<ICallInfo>
    {
    }
}
