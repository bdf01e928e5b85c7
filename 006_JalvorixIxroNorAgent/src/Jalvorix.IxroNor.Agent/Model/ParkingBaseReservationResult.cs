/*
 * Holds the outcome of checking a reservation. Entry, exit and stay checks are three-state flags,
 * amounts are decimals, and status, message and ticket id are strings.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseReservationResult
    {
        /// <summary>
        /// Null means the check was not reported, which differs from an explicit false.
        /// </summary>
        [JsonPropertyName("enterBefore")]
        public bool? EnterBefore { get; set; } = null;

        [JsonPropertyName("enterAfter")] public bool? EnterAfter { get; set; } = null;

        [JsonPropertyName("exitBefore")] public bool? ExitBefore { get; set; } = null;

        [JsonPropertyName("exitAfter")] public bool? ExitAfter { get; set; } = null;

        [JsonPropertyName("stayDuration")] public bool? StayDuration { get; set; } = null;

        [JsonPropertyName("reservationOk")] public bool? ReservationOk { get; set; } = null;

        /// <summary>
        /// Collected and due amounts are separate decimals; no property derives one from the other.
        /// </summary>
        [JsonPropertyName("additionalCollected")]
        public decimal? AdditionalCollected { get; set; } = null;

        [JsonPropertyName("additionalDue")] public decimal? AdditionalDue { get; set; } = null;

        [JsonPropertyName("message")] public string? Message { get; set; } = null;

        [JsonPropertyName("status")] public string? Status { get; set; } = null;

        [JsonPropertyName("ticketId")] public string? TicketId { get; set; } = null;
    }
}
