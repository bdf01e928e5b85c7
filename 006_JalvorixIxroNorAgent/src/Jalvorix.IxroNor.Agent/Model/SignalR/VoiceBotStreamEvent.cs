/*
 * Raw voice bot stream event with ids, a UTC timestamp stored as a long, an event type name and
 * the payload as JSON text; the timestamp's unit is not defined here.
 */
#nullable enable
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class VoiceBotStreamEvent
{
    public string? Id { get; set; }
    public string? ConferenceId { get; set; }
    public long TimestampUtc { get; set; }
    public string? EventType { get; set; }
    public string? EventJson { get; set; }
}
