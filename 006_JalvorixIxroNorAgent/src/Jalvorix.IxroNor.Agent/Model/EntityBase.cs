/*
 * Entity base: a long Id plus an optional region id, mapped from JSON fkRegion.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class EntityBase
    {
        public long Id { get; set; }

        [JsonPropertyName("fkRegion")]
        public long? RegionId { get; set; }
    }
}
