/*
 * Holds the fields of one ticket as shown in the detail panel. The ticket screens fill it through
 * ParkingBaseHelper.ToTicketDetailsViewModel, and it carries no logic of its own.
 */
using System;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

public class ParkingBaseTicketDetailsViewModel
{
	public DateTimeOffset Enter { get; set; }

	/// <summary>
	/// Nullable, unlike Enter, so a ticket can be shown without an exit time.
	/// </summary>
	public DateTimeOffset? Exit { get; set; }

	public string Ticket { get; set; } = string.Empty;

	/// <summary>
	/// The only string property without an initializer, so it stays null unless set.
	/// </summary>
	public string TicketType { get; set; }

	public string Status { get; set; } = string.Empty;

	/// <summary>
	/// Total, Paid and AmountDue are stored as given; nothing here derives one from the others.
	/// </summary>
	public decimal Total { get; set; }

	public decimal Paid { get; set; }

	public decimal AmountDue { get; set; }

	public Guid TicketId { get; set; }

	public string CreditCard { get; set; } = string.Empty;

	public string Name { get; set; } = string.Empty;

	public string Email { get; set; } = string.Empty;

	public string Phone { get; set; } = string.Empty;

	public string AccountNumber { get; set; } = string.Empty;

	public string PermitNumber { get; set; } = string.Empty;

	public string AccountId { get; set; } = string.Empty;

	public string PermitId { get; set; } = string.Empty;

	public string Plate { get; set; } = string.Empty;

	public string Color { get; set; } = string.Empty;

	public string Make { get; set; } = string.Empty;

	public string Model { get; set; } = string.Empty;

	public string VehicleId { get; set; } = string.Empty;

	public string HotelRoomNumber { get; set; } = string.Empty;

	public string HotelNote { get; set; } = string.Empty;

	public string HotelTicket { get; set; } = string.Empty;

	public string HotelName { get; set; } = string.Empty;

	/// <summary>
	/// Both validation bounds are nullable and can be set independently.
	/// </summary>
	public DateTimeOffset? ValidationStart { get; set; }

	public DateTimeOffset? ValidationEnd { get; set; }

	public string ValidationName { get; set; } = string.Empty;

	public string ValidationCode { get; set; } = string.Empty;
}
