/*
 * LocationTag links a tag (fkTag) to a lot (fkLot).
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public class LocationTag : EntityBase
{
    [JsonPropertyName("fkTag")]
    public long TagId { get; set; }
    
    [JsonPropertyName("fkLot")]
    public long LotId { get; set; }
}
