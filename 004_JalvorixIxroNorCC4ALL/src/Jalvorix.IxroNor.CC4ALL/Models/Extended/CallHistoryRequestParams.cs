/*
 * Defines paging parameters for a call-history query and the shape of its response.
 * CallHistoryResponse exposes TotalCount and a Calls list typed as ICallHistoryItem. The generic
 * subclass builds that list from its deserialized Items of type T. CallHistoryItem is one concrete
 * T, with nullable flags and timestamps bound to explicit JSON keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public class CallHistoryRequestParams
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    /// <summary>
    /// Starts as an empty string, so an unset filter reads as "" instead of null.
    /// </summary>
    public string Filter { get; set; } = "";
}

public abstract class CallHistoryResponse : ICallHistoryResponse
{
    public abstract int TotalCount { get; set; }
    public abstract List<ICallHistoryItem> Calls { get; }
}

public class CallHistoryResponse<T> : CallHistoryResponse where T : ICallHistoryItem
{
    public override int TotalCount { get; set; }
    [JsonPropertyName("Items")]
    public List<T> Items { get; set; }

    /// <summary>
    /// Builds a new list on each read by casting Items. It returns null when Items is null, and
    /// edits to the result never reach Items. Example: three Items give a fresh three-element list
    /// on every access.
    /// </summary>
    public override List<ICallHistoryItem> Calls => Items?.Cast<ICallHistoryItem>().ToList();
}

public class CallHistoryItem : ICallHistoryItem
{
    [JsonPropertyName("Id")]
    public string Id { get; set; }
    [JsonPropertyName("ContactId")]
    public string ContactId { get; set; }
    [JsonPropertyName("ContactName")]
    public string ContactName { get; set; }
    [JsonPropertyName("ContactNumber")]
    public string ContactNumber { get; set; }
    [JsonPropertyName("QueueId")]
    public string QueueId { get; set; }
    [JsonPropertyName("SessionId")]
    public string SessionId { get; set; }
    [JsonPropertyName("QueueName")]
    public string QueueName { get; set; }
    /// <summary>
    /// Nullable flags stay null when the key is absent, so callers must tell null apart from false.
    /// </summary>
    [JsonPropertyName("Handled")]
    public bool? Handled { get; set; }
    [JsonPropertyName("CallTime")]
    public DateTimeOffset? CallTime { get; set; }
    [JsonPropertyName("CallTimeEnd")]
    public DateTimeOffset? CallTimeEnd { get; set; }
    [JsonPropertyName("IsIncomingCall")]
    public bool? IsIncomingCall { get; set; }
    [JsonPropertyName("IsMissing")]
    public bool? IsMissing { get; set; }
    [JsonPropertyName("IsCallback")]
    public bool? IsCallback { get; set; }
    [JsonPropertyName("HandlingTime")]
    public DateTimeOffset? HandlingTime { get; set; }
}
