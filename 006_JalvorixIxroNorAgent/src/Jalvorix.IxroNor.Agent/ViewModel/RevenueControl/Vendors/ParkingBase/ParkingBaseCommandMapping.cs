/*
 * Lookup table from ParkingBase commands to the labels shown on action buttons;
 * ParkingBaseActionViewModel checks it first and splits the enum name for any command not listed.
 */
using System.Collections.Generic;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase
{
    internal static class ParkingBaseCommandMapping
    {
        /// <summary>
        /// A command added to the enum needs an entry here only if the split name is not the label
        /// wanted.
        /// </summary>
        internal static Dictionary<ParkingBaseCommand, string> ActionToDisplayName = new()
        {
            { ParkingBaseCommand.GetCompanies, "Get Companies" },
            { ParkingBaseCommand.GetGarages, "Get Garages" },
            { ParkingBaseCommand.GetDevice, "Get Device" },
            { ParkingBaseCommand.GetTickets, "Get Tickets" },
            { ParkingBaseCommand.GetMonthlyParkers, "Get Monthly Parkers" },
            { ParkingBaseCommand.KeepOpen, "Keep Open" },
            { ParkingBaseCommand.SendToKiosk, "Send To Kiosk" },
            { ParkingBaseCommand.Vend, "Vend Gate" },
        };
    }
}
