/*
 * Describes a selectable problem with its active flag, sort order, issues, and owning rule set and
 * category.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Model;

public class Problem : EntityBase
{
    public bool IsActive { get; set; }

    /// <summary>
    /// Name is serialized as ProblemName, so JSON using "Name" will not fill it.
    /// </summary>
    [JsonPropertyName("ProblemName")]
    public string Name { get; set; }
    public int SortOrder { get; set; }

    public List<Issue> Issues { get; set; }

    /// <summary>
    /// JsonIgnore keeps LotIssues out of JSON in both directions, so deserialization never fills
    /// it.
    /// </summary>
    [JsonIgnore]
    public List<LotIssue> LotIssues { get; set; }

    [JsonPropertyName("fkRuleSet")]
    public long RuleSetId { get; set; }

    [JsonPropertyName("fkCategory")]
    public long CategoryId { get; set; }
}
