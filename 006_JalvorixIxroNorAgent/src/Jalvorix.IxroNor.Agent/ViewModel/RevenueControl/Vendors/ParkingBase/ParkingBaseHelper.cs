/*
 * Converts a ParkingBase ticket model into the ticket-details view model by copying each field one
 * to one. The one derived value is TicketType, which is built from the boolean Monthly flag.
 */
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

internal static class ParkingBaseHelper
{
    /// <summary>
    /// Returns null for a null ticket, so callers can pass an optional lookup result straight
    /// through. TicketType is "MONTHLY" when Monthly is true and "TRANSIENT" otherwise, the same
    /// two strings the ticket search form offers.
    /// </summary>
    public static ParkingBaseTicketDetailsViewModel? ToTicketDetailsViewModel(ParkingBaseTicket? item)
    {
        if (item is null)
            return null;

        return new ParkingBaseTicketDetailsViewModel
        {
            Ticket = item.TicketNumber,
            Enter = item.Enter,
            Exit = item.Exit,
            Status = item.Status,
            TicketType = item.Monthly ? "MONTHLY" : "TRANSIENT",
            Total = item.TotalDue,
            Paid = item.AmountPaid,
            AmountDue = item.BalanceDue,
            CreditCard = item.CcLast4,
            TicketId = item.TicketId,
            Name = item.Name,
            Email = item.Email,
            Phone = item.Phone,
            PermitNumber = item.PermitNumber,
            AccountNumber = item.AccountNumber,
            PermitId = item.PermitId,
            AccountId = item.AccountId,
            Plate = item.Plate,
            Color = item.Color,
            Make = item.Make,
            Model = item.Model,
            VehicleId = item.VehicleId,
            HotelRoomNumber = item.HotelRoomNumber,
            HotelName = item.HotelName,
            HotelNote = item.HotelNote,
            HotelTicket = item.HotelTicket,
            ValidationName = item.ValidationName,
            ValidationCode = item.ValidationCode,
            ValidationStart = item.ValidationStart,
            ValidationEnd = item.ValidationEnd
        };
    }
}
