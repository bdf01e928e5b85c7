/*
 * Holds created and modified timestamps, sources and user ids for a record. Each value is nullable
 * and stays null when its JSON key is absent.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseMetadata
    {
        [JsonPropertyName("createdDate")] public DateTimeOffset? CreatedDate { get; set; } = null;

        [JsonPropertyName("createdSource")] public string? CreatedSource { get; set; } = null;

        [JsonPropertyName("createdUserId")] public string? CreatedUserId { get; set; } = null;

        [JsonPropertyName("modifiedDate")] public DateTimeOffset? ModifiedDate { get; set; } = null;

        [JsonPropertyName("modifiedSource")] public string? ModifiedSource { get; set; } = null;

        [JsonPropertyName("modifiedUserId")] public string? ModifiedUserId { get; set; } = null;
    }
}
