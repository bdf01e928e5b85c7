/*
 * Command requests for revenue-control equipment. The base supplies lot, lane, call id and
 * optional parameters, and each subclass only overrides CommandRoute with its own fixed path. The
 * route and the typed parameter property are kept out of JSON. The parameters are written instead
 * under commandParams through an object-typed mirror property.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class BaseRevenueControlCommandRequest : IRevenueControlCommandRequest
{
    public long LotId { get; set; }

    public long LaneId { get; set; }

    /// <summary>
    /// Non-nullable with no initializer, so it is null until assigned.
    /// </summary>
    public string CallId { get; set; }

    /// <summary>
    /// Excluded from JSON; CommandParamsJson below writes the same object.
    /// </summary>
    [JsonIgnore]
    public IRevenueControlCommandParams? CommandParams { get; set; }

    /// <summary>
    /// Declared as object so that System.Text.Json serializes the runtime type's properties; a
    /// property typed as the interface would serialize only the interface's members. It has no
    /// setter, so deserializing never fills it.
    /// </summary>
    [JsonPropertyName("commandParams")]
    public object? CommandParamsJson { get { return CommandParams; } }

    /// <summary>
    /// The base route is empty text; subclasses return a path such as /RevenueControl/OpenGate, and
    /// the JSON body never contains it.
    /// </summary>
    [JsonIgnore]
    public virtual string CommandRoute { get { return ""; } }
}

public class OpenGateRequest : BaseRevenueControlCommandRequest
{
    /// <summary>
    /// The six classes below follow the same pattern; only the path text differs.
    /// </summary>
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/OpenGate"; }
}

public class CloseGateRequest : BaseRevenueControlCommandRequest
{
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/CloseGate"; }
}

public class SetPriceRequest : BaseRevenueControlCommandRequest
{
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/SetPrice"; }
}

public class EjectTicketRequest : BaseRevenueControlCommandRequest
{
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/EjectTicket"; }
}

public class SwallowTicketRequest : BaseRevenueControlCommandRequest
{
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/SwallowTicket"; }
}

public class ShowTicketInfoRequest : BaseRevenueControlCommandRequest
{
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/ShowTicketInfo"; }
}

public class SetLostTicketRequest : BaseRevenueControlCommandRequest
{
    [JsonIgnore]
    public override string CommandRoute { get => "/RevenueControl/SetLostTicket"; }
}
