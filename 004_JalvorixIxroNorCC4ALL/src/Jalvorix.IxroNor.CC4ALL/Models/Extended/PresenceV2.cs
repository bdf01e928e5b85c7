/*
 * Presence payload of the V2 notification with explicit camelCase JSON keys. It holds the same
 * fields as ExtendedPresenceData, whose properties carry no JSON attributes.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class PresenceV2
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [Log(LogEventLevel.Information)]
    [JsonPropertyName("availability")]
    public string Availability { get; set; }
    [Log(LogEventLevel.Information)]
    [JsonPropertyName("activity")]
    public string Activity { get; set; }
    /// <summary>
    /// This is an int, so the JSON must carry a number, not text.
    /// </summary>
    [JsonPropertyName("simplifiedAvailability")]
    public int SimplifiedAvailability { get; set; }
    [JsonPropertyName("updatedAt")]
    public DateTime? UpdatedAt { get; set; }
}
