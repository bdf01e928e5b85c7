using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseTicket
    {
        [JsonPropertyName("ticketId")] public Guid TicketId { get; set; }

        [JsonPropertyName("ticketNumber")] public string? TicketNumber { get; set; }

        [JsonPropertyName("accountId")] public string? AccountId { get; set; }

        [JsonPropertyName("accountNumber")] public string? AccountNumber { get; set; }

        [JsonPropertyName("name")] public string? Name { get; set; }

        [JsonPropertyName("email")] public string? Email { get; set; }

        [JsonPropertyName("phone")] public string? Phone { get; set; }

        [JsonPropertyName("permitId")] public string? PermitId { get; set; }

        [JsonPropertyName("permitNumber")] public string? PermitNumber { get; set; }

        [JsonPropertyName("plate")] public string? Plate { get; set; }

        [JsonPropertyName("make")] public string? Make { get; set; }

        [JsonPropertyName("model")] public string? Model { get; set; }

        [JsonPropertyName("color")] public string? Color { get; set; }

        [JsonPropertyName("vehicleId")] public string? VehicleId { get; set; }

        [JsonPropertyName("status")] public string? Status { get; set; }

        [JsonPropertyName("enter")] public DateTimeOffset Enter { get; set; }

        [JsonPropertyName("exit")] public DateTimeOffset? Exit { get; set; }

        [JsonPropertyName("validationStart")] public DateTimeOffset ValidationStart { get; set; }

        [JsonPropertyName("validationEnd")] public DateTimeOffset ValidationEnd { get; set; }

        [JsonPropertyName("totalDue")] public decimal TotalDue { get; set; }

        [JsonPropertyName("amountPaid")] public decimal AmountPaid { get; set; }

        [JsonPropertyName("balanceDue")] public decimal BalanceDue { get; set; }

        [JsonPropertyName("monthly")] public bool Monthly { get; set; }

        [JsonPropertyName("ccLast4")] public string? CcLast4 { get; set; }

        [JsonPropertyName("rateCard")] public string? RateCard { get; set; }

        [JsonPropertyName("hotelName")] public string? HotelName { get; set; }

        [JsonPropertyName("hotelNote")] public string? HotelNote { get; set; }

        [JsonPropertyName("hotelRoomNumber")] public string? HotelRoomNumber { get; set; }

        [JsonPropertyName("hotelTicket")] public string? HotelTicket { get; set; }

        [JsonPropertyName("validationCode")] public string? ValidationCode { get; set; }

        [JsonPropertyName("validationName")] public string? ValidationName { get; set; }
    }
}
