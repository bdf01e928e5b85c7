/*
 * Joins one tag to one call matching group by id; JSON names the ids fkTag and
 * fkCallMatchingGroup.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class CallMatchingGroupTag: EntityBase
    {
        [JsonPropertyName("fkTag")]
        public long TagId { get; set; }
        [JsonPropertyName("fkCallMatchingGroup")]
        public long CallMatchingGroupId { get; set; }
    }
}
