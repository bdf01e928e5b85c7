/*
 * Shifts the arrival and departure times of FlashParcs tickets by an hour offset that the
 * call-center provider computes for a time zone, changing the tickets in place.
 */
using System;
using System.Collections.Generic;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs
{
    static class FlashTimesConverterHelper
    {
        /// <summary>
        /// Returns the same list it received, null included. For each time that is present, a Local
        /// value is first converted to UTC, while other kinds are used unchanged. Then the zone's
        /// offset is added: 14:00 with an offset of -5 becomes 09:00.
        /// </summary>
        public static List<GrmFlashParcsTicket> AdjustTimes(List<GrmFlashParcsTicket> tickets, ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, string timeZone)
        {
            if (tickets != null)
            {
                foreach (var ticket in tickets)
                {
                    if (ticket.Arrived.HasValue)
                    {
                        var arrivalOffset = callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(timeZone, ticket.Arrived.Value);
                        ticket.Arrived =
                          (ticket.Arrived.Value.Kind != DateTimeKind.Local ? ticket.Arrived.Value :
                          ticket.Arrived.Value.ToUniversalTime()).AddHours(arrivalOffset);
                    }

                    if (ticket.Departed.HasValue)
                    {
                        var departedOffset = callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(timeZone, ticket.Departed.Value);
                        ticket.Departed =
                            (ticket.Departed.Value.Kind != DateTimeKind.Local ? ticket.Departed.Value :
                           ticket.Departed.Value.ToUniversalTime()).AddHours(departedOffset);
                    }
                }
            }

            return tickets;
        }
    }
}
