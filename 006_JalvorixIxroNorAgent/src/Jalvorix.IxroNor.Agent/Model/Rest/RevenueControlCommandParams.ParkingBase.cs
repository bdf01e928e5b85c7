/*
 * Command parameters for ParkingBase. All derive from an empty abstract base that only groups them
 * under the revenue-control base, so each sends the "__type" tag. Query types fix Command through
 * a getter-only property, which is still serialized, and take optional search fields. The vend,
 * lost-ticket and execute-action types carry their own payloads.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public abstract class BaseParkingBaseCommandParams : BaseRevenueControlCommandParams
    {
    }

    public class ParkingBaseVendCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseVendCommandParams);

        public string Reason { get; set; }
    }

    public class ParkingBaseSetLostTicketCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseSetLostTicketCommandParams);

        public ParkingBaseParkingInfo ParkingInfo { get; set; }
    }

    /// <summary>
    /// Action offered by the server: Command is exchanged as its enum member name, and ToString
    /// returns just that name, leaving Parameters out.
    /// </summary>
    public class ParkingBaseSpecificAction
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ParkingBaseCommand Command { get; set; }
        public Dictionary<string, string> Parameters { get; set; }

        public override string ToString()
        {
            return Command.ToString();
        }
    }

    public class ParkingBaseExecuteActionCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseExecuteActionCommandParams);

        /// <summary>
        /// Settable here and without a string converter attribute, so the serializer options decide
        /// its JSON form.
        /// </summary>
        public ParkingBaseCommand Command { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    public class ParkingBaseGetTicketsCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseGetTicketsCommandParams);

        /// <summary>
        /// Getter-only and always GetTickets, so callers cannot send another command with these
        /// filters.
        /// </summary>
        public ParkingBaseCommand Command => ParkingBaseCommand.GetTickets;

        /// <summary>
        /// Each filter is nullable, so a filter left unset goes out as null unless the serializer
        /// options skip nulls.
        /// </summary>
        public DateTime? ByDate { get; set; }
        public string LicensePlate { get; set; }
        public string Email { get; set; }
        public string TicketType { get; set; }
        public string TicketNumber { get; set; }
        public string Phone { get; set; }
        public string Name { get; set; }
        public string CcLast4 { get; set; }
    }

    public class ParkingBaseGetMonthlyParkersCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseGetMonthlyParkersCommandParams);

        public ParkingBaseCommand Command => ParkingBaseCommand.GetMonthlyParkers;

        public string AccountNumber { get; set; }
        public string UnitNumber { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string TagNumber { get; set; }
        public string LicensePlate { get; set; }
    }

    public class ParkingBaseGetReservationsCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseGetReservationsCommandParams);

        /// <summary>
        /// Always GetReservations; the fields below page and bound the result.
        /// </summary>
        public ParkingBaseCommand Command => ParkingBaseCommand.GetReservations;

        /// <summary>
        /// Plain ints, so both are sent as 0 unless set.
        /// </summary>
        public int Limit { get; set; }
        public int Skip { get; set; }

        /// <summary>
        /// Nullable, so either end of the window can be sent as null.
        /// </summary>
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
    }

    public class ParkingBaseSearchReservationsCommandParams : BaseParkingBaseCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ParkingBaseSearchReservationsCommandParams);

        /// <summary>
        /// Always SearchReservations; it adds search fields to the same paging and date fields as
        /// the plain reservation query.
        /// </summary>
        public ParkingBaseCommand Command => ParkingBaseCommand.SearchReservations;

        public string ReservationCompany { get; set; }
        public string ReservationCode { get; set; }
        public string Email { get; set; }
        public string LicencePlate { get; set; }
        public string PhoneNumber { get; set; }
        public string Pan { get; set; }

        public int Limit { get; set; }
        public int Skip { get; set; }

        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
    }
}
