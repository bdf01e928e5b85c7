/*
 * Flat record of one past call or incident: lot and lane, agent, outcome flags, free-text problem,
 * issue and notes, queue, call, wrap-up and total timings, ticket, payment and parker details,
 * recording flags, and call-matching and session ids.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class History : EntityBase
    {
        #region Properties
        /// <summary>
        /// Id of the incident this row belongs to, separate from the inherited Id.
        /// </summary>
        public long IncidentId { get; set; }
        public DateTime CallTime { get; set; }
        public string? LotNumber { get; set; }
        public string? LotName { get; set; }
        public string? Lane { get; set; }
        public int H { get; set; }
        public string? Agent { get; set; }
        public bool Vend { get; set; }
        public bool Alert { get; set; }
        public string? Problem { get; set; }
        public string? Issue { get; set; }
        public string? Notes { get; set; }
        public string? MonthlyCard { get; set; }
        public string? Support { get; set; }
        public string? AudioVideoQuality { get; set; }
        public string? SipAddress { get; set; }
        /// <summary>
        /// Timing figures are whole numbers; nothing here computes TotalTime from the others, so it
        /// holds whatever the source supplied.
        /// </summary>
        public int QueueTime { get; set; }
        public int CallDuration { get; set; }
        public int Wrapup { get; set; }
        public int TotalTime { get; set; }
        public DateTime? TicketDate { get; set; }
        public string? TicketNumber { get; set; }
        public DateTime? TicketStartDate { get; set; }
        public DateTime? TicketEndDate { get; set; }
        public string? ValidationNumber { get; set; }
        public string? OriginationValidation { get; set; }
        public string? Vehicle { get; set; }
        public string? LicensePlate { get; set; }
        public string? ReceiptNumber { get; set; }
        public string? ConfirmationNumber { get; set; }
        public string? AccessCardNumber { get; set; }
        /// <summary>
        /// Money values such as AmountNeeded, AmountPaid and MachinePrice are strings, so nothing
        /// here parses or checks them as numbers.
        /// </summary>
        public string? AmountNeeded { get; set; }
        public string? AmountPaid { get; set; }
        public string? AVISticker { get; set; }
        public string? CardName { get; set; }
        public string? CompanyName { get; set; }
        public string? FormOfPayment { get; set; }
        public string? GateVendConfirmed { get; set; }
        public string? GymPass { get; set; }
        public string? HotelRoomNumber { get; set; }
        public string? LastFourDigitsCard { get; set; }
        public string? MachineMessage { get; set; }
        public string? MachinePrice { get; set; }
        public string? SpotNumber { get; set; }
        public string? TimePaid { get; set; }
        public string? TypeOfCard { get; set; }
        public string? UnitApartment { get; set; }
        public string? Recording { get; set; }
        /// <summary>
        /// A plain int, not the System.DayOfWeek enum; which number means which day is not fixed
        /// here.
        /// </summary>
        public int DayOfWeek { get; set; }
        public bool IsRecordingFound { get; set; }
        public bool IsVideoRecordingFound { get; set; }
        /// <summary>
        /// Nullable, so besides true and false it can be unset when the source gives no value.
        /// </summary>
        public bool? IsCallClosedByAgent { get; set; }
        public string? Parker { get; set; }
        public string? ParkerName { get; set; }
        public string? ParkerAccessCardNumber { get; set; }
        public string? ParkerAccessLevel { get; set; }
        public string? ParkerPhone { get; set; }
        public string? ParkerEmail { get; set; }
        public string? ParkerHomeAddress { get; set; }
        public string? Caller { get; set; }
        public DateTime CCTime { get; set; }
        public long? CallCenterRegionId { get; set; }
        public long? CallMatchingGroupId { get; set; }
        public string CallMatchingGroupName { get; set; }
        public string? CallSource { get; set; }
        public string CallId { get; set; }
        public string SessionId { get; set; }
        public string? Manager { get; set; }

        public string? VBId { get; set; }
        public float VBDur { get; set; }
        public string? VBFileName { get; set; }
        public string? VBCallSegment { get; set; }

        /// <summary>
        /// Derived on each read and excluded from JSON: true only when Notes has a non-whitespace
        /// character, e.g. null or "   " gives false, "ok" gives true.
        /// </summary>
        [JsonIgnore]
        public bool NotesVisible => !string.IsNullOrWhiteSpace(Notes);
        public bool IsTransferred { get; set; }
        #endregion
    }
}
