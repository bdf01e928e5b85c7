/*
 * LotIssue is a lot-specific Issue that adds lot and issue keys. Its Lot and Issue navigation
 * objects are excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public class LotIssue : Issue
{
    [JsonPropertyName("fkLot")]
    public long LotId { get; set; }
    
    [JsonIgnore]
    public Lot Lot { get; set; }
    
    [JsonPropertyName("fkIssue")]
    public long IssueId { get; set; }

    [JsonIgnore]
    public Issue Issue { get; set; }
}
