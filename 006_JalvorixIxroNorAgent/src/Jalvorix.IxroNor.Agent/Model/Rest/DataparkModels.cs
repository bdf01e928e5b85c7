using Jalvorix.IxroNor.Agent.Model.Dataparks;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class DataparkLane
{
    public List<DataparkAction> Actions { get; set; } = new List<DataparkAction>();
}

public class DataparkAction
{
    public long Id { get; set; }

    public string? Name { get; set; }

    public List<DataparkActionProperty> Properties { get; set; } = new List<DataparkActionProperty>();
}

public class DataparkActionProperty
{
    public long Id { get; set; }

    public string? Name { get; set; }

    public List<DataparkValue> Values { get; set; } = new List<DataparkValue>();
}

public class GetDataparkLaneRequest
{
    public string? ServiceUrl { get; set; }

    public long LaneId { get; set; }

    public string? CallId { get; set; }

    public bool IsBehindGateway { get; set; }

    public string? RevenueControlGatewayId { get; set; }

    public string? RevenueControlReserveGatewayId { get; set; }
}

public class GetDataparkLaneResponse : Response
{
    public DataparkLane? Lane { get; set; }
}
