/*
 * Shared base and common types for revenue-control command parameters. Each type overrides
 * TypeName, and the base turns it into a "__type" property that names the server-side type, so a
 * receiver can tell which parameter class was sent. The FlashParcs types share a SupportCallId
 * through FlashParcsCallIdCommandParams.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public abstract class BaseRevenueControlCommandParams : IRevenueControlCommandParams
    {
        /// <summary>
        /// Order -1000 writes this before every property left at the default order of 0. For
        /// example, FlashParcsOpenGateCommandParams produces
        /// "grm.service.model.RevenueControl.FlashParcsOpenGateCommandParams, GRM.Service.Model".
        /// </summary>
        [JsonPropertyName("__type"), JsonPropertyOrder(-1000)]
        public string GrmApiType => $"grm.service.model.RevenueControl.{TypeName}, GRM.Service.Model";

        /// <summary>
        /// Excluded from the JSON, so only the composed __type value is sent. A subclass of a
        /// concrete class must override it again, or it would send its parent's name.
        /// </summary>
        [JsonIgnore]
        public abstract string TypeName { get; }
    }

    public class FlashParcsCallIdCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlashParcsCallIdCommandParams);

        public string SupportCallId { get; set; }
    }

    public class PriceCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(PriceCommandParams);

        public int Price { get; set; }
    }

    public class TicketCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(TicketCommandParams);

        public string Ticket { get; set; }
    }


    /// <summary>
    /// Adds a ticket, an account contact and a reason to the inherited SupportCallId; its own
    /// TypeName override keeps the tag from naming FlashParcsCallIdCommandParams.
    /// </summary>
    public class FlashParcsCloseCallCommandParams : FlashParcsCallIdCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlashParcsCloseCallCommandParams);

        public string TicketId { get; set; }
        public string MonthlyAccountContactId { get; set; }
        public string Reason { get; set; }
    }

    public class FlashParcsOpenGateCommandParams : FlashParcsCallIdCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlashParcsOpenGateCommandParams);

        public string Reason { get; set; }
    }

    public class FlashParcsShowTicketInfoCommandParams : FlashParcsCallIdCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlashParcsShowTicketInfoCommandParams);

        public string Ticket { get; set; }
        public string CardLastFourDigits { get; set; }
        public string MobileLastFourDigits { get; set; }
        public string MobileFirstSixDigits { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
    }

    public class FlashParcsSetLostTicketCommandParams : FlashParcsCallIdCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlashParcsSetLostTicketCommandParams);

        public string PriceId { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is sent as DateTime.MinValue.
        /// </summary>
        public System.DateTime EntryDateTime { get; set; }
    }

    public class FlashParcsExecuteActionCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlashParcsExecuteActionCommandParams);

        public FlashParcsAction Action { get; set; }

        /// <summary>
        /// Starts empty, so values can be added at once.
        /// </summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Though it has no vendor prefix, it extends the FlashParcs call-id type and so also sends
    /// SupportCallId.
    /// </summary>
    public class ValidateTicketCommandParams : FlashParcsCallIdCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ValidateTicketCommandParams);

        public string Ticket { get; set; }
        public string PriceId { get; set; }
    }
}
