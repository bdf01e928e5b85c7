/*
 * Command parameter types for Amano One devices. Each extends the shared revenue-control base, so
 * it serializes with a "__type" tag built from its TypeName, plus a DeviceID for the target
 * device. Specific actions describe a command and its string parameters, and the execute-action
 * params send one of them back.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public abstract class BaseAmanoOneCommandParams : BaseRevenueControlCommandParams
    {
        public string DeviceID { get; set; }
    }

    public class AmanoOneTicketSearchCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneTicketSearchCommandParams);

        public string SearchTerm { get; set; }
        public string SearchCategory { get; set; }
    }

    public class AmanoOneLostTicketCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneLostTicketCommandParams);

        /// <summary>
        /// The entry time is passed as a string, so its format is left to the caller.
        /// </summary>
        public string EntryTimeUTC { get; set; }
    }

    public class AmanoOneValidateTicketCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneValidateTicketCommandParams);

        /// <summary>
        /// The account number is a 64-bit integer, while the offer is named by a string.
        /// </summary>
        public long ValidationAccountNumber { get; set; }
        public string ValidationOfferName { get; set; }
    }

    public class AmanoOneOpenGateCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneOpenGateCommandParams);
    }

    public class AmanoOneVendCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneVendCommandParams);
    }

    public class AmanoOneReCallCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneReCallCommandParams);
    }

    /// <summary>
    /// Action as listed by the server: Command travels as its enum member name, and ToString
    /// returns that name alone, leaving Parameters out.
    /// </summary>
    public class AmanoOneSpecificAction
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public AmanoOneCommand Command { get; set; }
        public Dictionary<string, string> Parameters { get; set; }

        public override string ToString()
        {
            return Command.ToString();
        }
    }

    public class AmanoOneExecuteActionCommandParams : BaseAmanoOneCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(AmanoOneExecuteActionCommandParams);

        /// <summary>
        /// Unlike AmanoOneSpecificAction, Command has no string converter attribute here, so its
        /// JSON form follows the serializer options in use.
        /// </summary>
        public AmanoOneCommand Command { get; set; }

        public Dictionary<string, string> Parameters { get; set; }
    }
}
