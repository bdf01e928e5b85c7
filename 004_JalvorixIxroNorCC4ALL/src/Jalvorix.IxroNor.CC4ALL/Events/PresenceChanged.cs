/*
 * Prism pub/sub event whose subscribers receive a PresenceData payload.
 */
using Prism.Events;
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.CC4All.Events
{
    public class PresenceChanged : PubSubEvent<PresenceData>
    {
    }
}
