/*
 * Shifts the times on ParkingBase tickets, reservations and monthly parkers by an hour offset that
 * the call-center provider derives from the lot's time zone and each instant. Every overload
 * changes the object it is given in place and returns that same object, so callers can use the
 * result or the original. A monthly parker's park tickets are adjusted by the list overload, which
 * in turn adjusts each ticket.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

internal static class ParkingBaseTimesConverterHelper
{
    /// <summary>
    /// A null list gives a new empty list; otherwise every ticket is shifted in place and the same
    /// list is returned.
    /// </summary>
    public static List<ParkingBaseTicket> AdjustTimes(List<ParkingBaseTicket> tickets,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        string timeZone
        )
    {
        if (tickets == null)
            return new List<ParkingBaseTicket>();

        foreach (var ticket in tickets)
        {
            AdjustTimes(ticket, callCenterTimeOffsetProvider, timeZone);
        }

        return tickets;
    }

    public static ParkingBaseTicket AdjustTimes(ParkingBaseTicket ticket,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        string timeZone)
    {
        // A time holding its default value is skipped, so unset times stay unset instead of being
        // shifted.
        if (ticket.Enter != default)
        {
            ticket.Enter = ApplyOffset(ticket.Enter, callCenterTimeOffsetProvider, timeZone);
        }

        // A missing exit time is left null.
        if (ticket.Exit.HasValue)
        {
            ticket.Exit = ApplyOffset(ticket.Exit, callCenterTimeOffsetProvider, timeZone);
        }

        if (ticket.ValidationStart != default)
        {
            ticket.ValidationStart = ApplyOffset(ticket.ValidationStart, callCenterTimeOffsetProvider, timeZone);
        }

        if (ticket.ValidationEnd != default)
        {
            ticket.ValidationEnd = ApplyOffset(ticket.ValidationEnd, callCenterTimeOffsetProvider, timeZone);
        }

        return ticket;
    }

    public static ParkingBaseReservation AdjustTimes(ParkingBaseReservation reservation,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        string timeZone)
    {
        // Each of the six optional times is shifted only when present.
        if (reservation.CheckinBeforeTime.HasValue)
            reservation.CheckinBeforeTime = ApplyOffset(reservation.CheckinBeforeTime, callCenterTimeOffsetProvider, timeZone);

        if (reservation.CheckinAfterTime.HasValue)
            reservation.CheckinAfterTime = ApplyOffset(reservation.CheckinAfterTime, callCenterTimeOffsetProvider, timeZone);

        if (reservation.CheckoutBeforeTime.HasValue)
            reservation.CheckoutBeforeTime = ApplyOffset(reservation.CheckoutBeforeTime, callCenterTimeOffsetProvider, timeZone);

        if (reservation.CheckoutAfterTime.HasValue)
            reservation.CheckoutAfterTime = ApplyOffset(reservation.CheckoutAfterTime, callCenterTimeOffsetProvider, timeZone);

        if (reservation.CheckinTime.HasValue)
            reservation.CheckinTime = ApplyOffset(reservation.CheckinTime, callCenterTimeOffsetProvider, timeZone);

        if (reservation.CheckoutTime.HasValue)
            reservation.CheckoutTime = ApplyOffset(reservation.CheckoutTime, callCenterTimeOffsetProvider, timeZone);

        return reservation;
    }

    public static ParkingBaseMonthlyParker AdjustTimes(ParkingBaseMonthlyParker monthlyParker,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        string timeZone)
    {
        // Replaces Parks with the adjusted list, so a null Parks becomes an empty list.
        monthlyParker.Parks = AdjustTimes(monthlyParker.Parks, callCenterTimeOffsetProvider, timeZone);
        return monthlyParker;
    }

    private static DateTimeOffset? ApplyOffset(DateTimeOffset? value,
        ICallCenterTimeOffsetProvider provider, string timeZone)
    {
        // Lets nullable times pass through the same path, with null mapping to null.
        if (!value.HasValue) return null;

        return ApplyOffset(value.Value, provider, timeZone);
    }

    private static DateTimeOffset ApplyOffset(DateTimeOffset value,
        ICallCenterTimeOffsetProvider provider, string timeZone)
    {
        // The offset is asked for per instant, so it can differ between dates in the same zone.
        int offsetHours = provider.GetTZRelatedTimeOffset(timeZone, value);
        var val = value.DateTime;
        // AddHours keeps the original offset and moves the clock. For example, 10:00 +00:00 with
        // an offset of -5 becomes 05:00 +00:00.
        if (val.Kind != DateTimeKind.Local)
            return value.AddHours(offsetHours);
        val = value.DateTime;
        val = val.ToUniversalTime();
        return new DateTimeOffset(val.AddHours(offsetHours), TimeSpan.Zero);
    }
}
