/*
 * One filter condition of field, operator and value, which can also hold its own Filters list
 * joined by its own Logic, giving a tree of any depth.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class FilteringInfo
{
    public string? Field { get; set; }
    public string? Operator { get; set; }
    public string? Value { get; set; }
    public List<FilteringInfo>? Filters { get; set; }
    public string? Logic { get; set; }
}
