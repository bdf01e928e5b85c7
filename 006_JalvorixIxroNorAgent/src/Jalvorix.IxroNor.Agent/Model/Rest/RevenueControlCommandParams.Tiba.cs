/*
 * Price and ticket command parameters for several vendors, built on the shared PriceCommandParams
 * and TicketCommandParams, so each inherits Price or Ticket and the "__type" tag. Each class
 * overrides TypeName, which is why otherwise empty classes such as AmanoSetPriceCommandParams
 * exist: they change only the tag that is sent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class FlowbirdSetLostTicketCommandParams : PriceCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlowbirdSetLostTicketCommandParams);

        public string TerminalGuid { get; set; }

        /// <summary>
        /// The only constructor needs the terminal guid, so no instance is made without one.
        /// </summary>
        public FlowbirdSetLostTicketCommandParams(string terminalGuid) : base()
        {
            this.TerminalGuid = terminalGuid;
        }
    }

    public class FlowbirdSetPriceCommandParams : PriceCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(FlowbirdSetPriceCommandParams);

        public string TerminalGuid { get; set; }

        public FlowbirdSetPriceCommandParams(string terminalGuid) : base()
        {
            this.TerminalGuid = terminalGuid;
        }
    }

    public class TibaSetPriceCommandParams : PriceCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(TibaSetPriceCommandParams);

        public string Ticket { get; set; }
    }

    public class AmanoSetPriceCommandParams : PriceCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoSetPriceCommandParams);
    }

    /// <summary>
    /// Derives from TibaSetPriceCommandParams and inherits its Price, but overrides TypeName so the
    /// tag names the Zeag type.
    /// </summary>
    public class ZeagSetPriceCommandParams : TibaSetPriceCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ZeagSetPriceCommandParams);

        public string Ticket { get; set; }
    }

    public class ZeagShowTicketInfoCommandParams : TicketCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ZeagShowTicketInfoCommandParams);
    }

    public class ZeagSetLostTicketCommandParams : TicketCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(ZeagSetLostTicketCommandParams);
    }

    public class TibaShowTicketInfoCommandParams : TicketCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(TibaShowTicketInfoCommandParams);
    }

    /// <summary>
    /// Carries an action plus free-form string values, with no ticket or price fields.
    /// </summary>
    public class TibaExecuteActionCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(TibaExecuteActionCommandParams);

        public TibaAction Action { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so callers can add values without creating it first.
        /// </summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
