/*
 * Command parameters for ResolveParking gates. Every type extends a base that adds AppGateGuid and
 * inherits the "__type" tag. The open, close, vend and status types each fix Command in a
 * getter-only property, while the execute-action type takes Command from the caller.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public abstract class BaseResolveParkingCommandParams : BaseRevenueControlCommandParams
    {
        public string AppGateGuid { get; set; }
    }

    public class ResolveParkingOpenGateCommandParams : BaseResolveParkingCommandParams
    {
        /// <summary>
        /// Getter-only but still serialized, so the JSON always names OpenGate.
        /// </summary>
        public ResolveParkingCommand Command => ResolveParkingCommand.OpenGate;

        [JsonIgnore]
        public override string TypeName => nameof(ResolveParkingOpenGateCommandParams);
    }

    public class ResolveParkingCloseGateCommandParams : BaseResolveParkingCommandParams
    {
        public ResolveParkingCommand Command => ResolveParkingCommand.CloseGate;

        [JsonIgnore]
        public override string TypeName => nameof(ResolveParkingCloseGateCommandParams);
    }

    public class ResolveParkingVendCommandParams : BaseResolveParkingCommandParams
    {
        public ResolveParkingCommand Command => ResolveParkingCommand.Vend;

        [JsonIgnore]
        public override string TypeName => nameof(ResolveParkingVendCommandParams);
    }

    public class ResolveParkingGateStatusCommandParams : BaseResolveParkingCommandParams
    {
        public ResolveParkingCommand Command => ResolveParkingCommand.GateStatus;

        [JsonIgnore]
        public override string TypeName => nameof(ResolveParkingGateStatusCommandParams);
    }

    /// <summary>
    /// Sends only the chosen command and the gate guid; it has no parameter dictionary, unlike the
    /// other vendors' execute-action types.
    /// </summary>
    public class ResolveParkingExecuteActionCommandParams : BaseResolveParkingCommandParams
    {
        public ResolveParkingCommand Command { get; set; }

        [JsonIgnore]
        public override string TypeName => nameof(ResolveParkingExecuteActionCommandParams);
    }

    /// <summary>
    /// Action as listed by the server: Command uses its enum member name both in JSON and as the
    /// ToString result.
    /// </summary>
    public class ResolveParkingSpecificAction
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ResolveParkingCommand Command { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        public override string ToString()
        {
            return Command.ToString();
        }
    }
}
