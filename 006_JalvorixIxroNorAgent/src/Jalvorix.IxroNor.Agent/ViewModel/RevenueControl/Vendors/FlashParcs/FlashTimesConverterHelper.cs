using System;
using System.Collections.Generic;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs
{
    static class FlashTimesConverterHelper
    {
        public static List<GrmFlashParcsTicket> AdjustTimes(List<GrmFlashParcsTicket> tickets, ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, string timeZone)
        {
            if (tickets != null)
            {
                foreach (var tibaTicketInfo in tickets)
                {
                    if (tibaTicketInfo.Arrived.HasValue)
                    {
                        var arrivalOffset = callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(timeZone, tibaTicketInfo.Arrived.Value);
                        tibaTicketInfo.Arrived =
                          (tibaTicketInfo.Arrived.Value.Kind != DateTimeKind.Local ? tibaTicketInfo.Arrived.Value :
                          tibaTicketInfo.Arrived.Value.ToUniversalTime()).AddHours(arrivalOffset);
                    }

                    if (tibaTicketInfo.Departed.HasValue)
                    {
                        var departedOffset = callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(timeZone, tibaTicketInfo.Departed.Value);
                        tibaTicketInfo.Departed =
                            (tibaTicketInfo.Departed.Value.Kind != DateTimeKind.Local ? tibaTicketInfo.Departed.Value :
                           tibaTicketInfo.Departed.Value.ToUniversalTime()).AddHours(departedOffset);
                    }
                }
            }

            return tickets;
        }
    }
}
