/*
 * Region list response, plus a hierarchy response that does not derive from the shared envelope.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetRegionsResponse : CollectionResponse<Region>
{
}

public class GetCallCentersRegionHierarchyResponse
{
    /// <summary>
    /// Starts as an empty list, so an instance built in code never has a null list.
    /// </summary>
    public List<RegionHierarchyItem> RegionsHierarchyList { get; set; } = [];
}
