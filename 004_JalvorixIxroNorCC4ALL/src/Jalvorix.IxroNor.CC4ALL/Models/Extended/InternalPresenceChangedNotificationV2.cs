/*
 * Second form of the presence change notice, with explicit camelCase JSON keys and a PresenceV2
 * payload.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class InternalPresenceChangedNotificationV2
{
    [JsonPropertyName("hasClient")]
    public bool HasClient { get; set; }
    [Log(LogEventLevel.Information)]
    [JsonPropertyName("reason")]
    public string Reason { get; set; }
    /// <summary>
    /// Holds a single nullable time, unlike the dictionary of times in
    /// InternalPresenceChangedNotification; null means no time was sent.
    /// </summary>
    [JsonPropertyName("lastHandledTime")]
    public DateTime? LastHandledTime { get; set; }
    [Log(LogEventLevel.Information)]
    [JsonPropertyName("presence")]
    public PresenceV2 Presence { get; set; }
    /// <summary>
    /// Both flags are false when their keys are absent.
    /// </summary>
    [JsonPropertyName("isChangedByAgent")]
    public bool IsChangedByAgent { get; set; }
    [JsonPropertyName("agentAlreadyInHandling")]
    public bool AgentAlreadyInHandling { get; set; }
}
