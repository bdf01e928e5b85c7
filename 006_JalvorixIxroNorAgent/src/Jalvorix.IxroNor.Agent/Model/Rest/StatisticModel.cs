/*
 * Agent statistics response, plus the generic collection request that the lot and lane requests
 * extend.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class AgentStatisticResponse : Response
{
    public AgentStatistic? AgentStatistic { get; set; }
}

public class CollectionRequest
{
    /// <summary>
    /// Sort starts empty rather than null; Limit and Skip are nullable, so an unset value can be
    /// told apart from 0.
    /// </summary>
    public List<SortingInfo> Sort { get; set; } = [];
    public FilterGroupInfo? Filter { get; set; }
    public int? Limit { get; set; }
    public int? Skip { get; set; }
}
