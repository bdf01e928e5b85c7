/*
 * Command parameters for IPParking terminals. Most extend a base that adds TerminalAddress, and
 * all inherit the "__type" tag from the revenue-control base. Some types fix their command in a
 * getter-only property, others take it as a settable value with string parameters, and one passes
 * the command's arguments as pre-serialized JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public abstract class BaseIPParkingCommandParams : BaseRevenueControlCommandParams
    {
        public string TerminalAddress { get; set; }
    }

    /// <summary>
    /// Its Command is fixed to GetParkerInfo, and it also implements
    /// IIPParkingExecuteActionCommandParams, so it can be handled wherever that interface is
    /// expected.
    /// </summary>
    public class IPParkingGetParkerInfoCommandParams : BaseIPParkingCommandParams, IIPParkingExecuteActionCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingGetParkerInfoCommandParams);

        public IPParkingCommand Command => IPParkingCommand.GetParkerInfo;
    }

    /// <summary>
    /// Derives from the revenue-control base directly, so it carries no TerminalAddress; the
    /// command's own arguments go as an already-serialized JSON string.
    /// </summary>
    public class IPParkingSpecificCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingSpecificCommandParams);

        public IPParkingCommand Command { get; set; }
        public string CommandParamsJson { get; set; }
    }

    public class IPParkingExecuteActionCommandParams : BaseIPParkingCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingExecuteActionCommandParams);

        /// <summary>
        /// Set by the caller, unlike the fixed Command of IPParkingGetParkerInfoCommandParams.
        /// </summary>
        public IPParkingCommand Command { get; set; }

        public Dictionary<string, string> Parameters { get; set; }
    }

    /// <summary>
    /// Action as described by the server: Command is read and written as its member name, and
    /// ToString returns just that name.
    /// </summary>
    public class IPParkingSpecificAction
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public IPParkingCommand Command { get; set; }
        public Dictionary<string, string> Parameters { get; set; }

        public override string ToString()
        {
            return Command.ToString();
        }
    }

    public class IPParkingOpenGateCommandParams : BaseIPParkingCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingOpenGateCommandParams);

        public string UserName { get; set; }
        /// <summary>
        /// A value type, so it sends 0 when not set.
        /// </summary>
        public int Identification { get; set; }
        /// <summary>
        /// The reason is written as its enum member name.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public IPParkingOpenGateReasonType Reason { get; set; }
        public string ReasonInfo { get; set; }
    }

    public class IPParkingCreateLostTicketParams : BaseIPParkingCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingCreateLostTicketParams);

        public string HostAddress { get; set; }
        public string UserName { get; set; }
        public DateTimeOffset StartDateTime { get; set; }
    }

    public class IPParkingBaseCommandParams : BaseIPParkingCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingBaseCommandParams);

        public string HostAddress { get; set; }
        public string OperatorName { get; set; }
        public string Reason { get; set; }
    }

    public class IPParkingSearchCommandParams : BaseIPParkingCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(IPParkingSearchCommandParams);

        public string LicensePlate { get; set; }

        public string ExternalNumber { get; set; }

        public string InternalNumber { get; set; }
    }
}
