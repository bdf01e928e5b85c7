/*
 * Read-only shape of one call history entry, where each property carries a JsonPropertyName
 * spelled exactly like its own name.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public interface ICallHistoryItem
{
    [JsonPropertyName("Id")]
    string Id { get; }
    [JsonPropertyName("ContactId")]
    string ContactId { get; }
    [JsonPropertyName("ContactName")]
    string ContactName { get; }
    [JsonPropertyName("ContactNumber")]
    string ContactNumber { get; }
    [JsonPropertyName("QueueId")]
    string QueueId { get; }
    [JsonPropertyName("SessionId")]
    string SessionId { get; }
    [JsonPropertyName("QueueName")]
    string QueueName { get; }
    /// <summary>
    /// These flags and times are nullable, so a missing or null JSON value stays null rather than
    /// becoming false or a default date.
    /// </summary>
    [JsonPropertyName("Handled")]
    bool? Handled { get; }
    [JsonPropertyName("CallTime")]
    DateTimeOffset? CallTime { get; }
    [JsonPropertyName("CallTimeEnd")]
    DateTimeOffset? CallTimeEnd { get; }
    [JsonPropertyName("IsIncomingCall")]
    bool? IsIncomingCall { get; }
    [JsonPropertyName("IsMissing")]
    bool? IsMissing { get; }
    [JsonPropertyName("IsCallback")]
    bool? IsCallback { get; }
    [JsonPropertyName("HandlingTime")]
    DateTimeOffset? HandlingTime { get; }
}
