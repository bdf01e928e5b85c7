/*
 * Top-level filter: a Logic string that joins a list of FilteringInfo conditions.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class FilterGroupInfo
{
    public string? Logic { get; set; }
    public List<FilteringInfo>? Filters { get; set; }
}
