/*
 * Defines three separate Prism events that share one positional record holding a source string,
 * revenue control settings, a lane and search text. Subscribers therefore tell requests apart by
 * the event type they subscribe to, not by the payload.
 */
using Prism.Events;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.Model.Events
{
    public class RefreshIPParkingParkerInfoEvent : PubSubEvent<RefreshIPParkingDetailsEventArgs>
    {
    }

    public class RefreshIPParkingRecentHistoryEvent : PubSubEvent<RefreshIPParkingDetailsEventArgs>
    {
    }

    public class RefreshIPParkingDetailsEvent : PubSubEvent<RefreshIPParkingDetailsEventArgs>
    {
    }

    public record RefreshIPParkingDetailsEventArgs(
        string Source, RevenueControlSettings RevenueControlSettings, Lane Lane, string SearchText);
}
