/*
 * Maps the call variables JSON object onto properties. Each JsonPropertyName gives the exact key,
 * and most keys are snake_case, so renaming a property leaves the wire format unchanged while
 * editing an attribute changes it.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class CallVariablesResponse
{
    [JsonPropertyName("endpoint_phonenumber")]
    public string EndpointPhoneNumber { get; set; }

    [JsonPropertyName("endpoint_upn")]
    public string EndpointUpn { get; set; }

    [JsonPropertyName("caller_id")]
    [Log(LogEventLevel.Information)]
    public string CallerId { get; set; }

    [JsonPropertyName("caller_name")]
    [Log(LogEventLevel.Information)]
    public string CallerName { get; set; }

    [JsonPropertyName("caller_number")]
    [Log(LogEventLevel.Information)]
    public string CallerNumber { get; set; }

    [JsonPropertyName("call_sessionid")]
    [Log(LogEventLevel.Information)]
    public string CallSessionId { get; set; }

    /// <summary>
    /// StationId is read from and written to the JSON key NoodoeID, not a key matching its own
    /// name.
    /// </summary>
    [JsonPropertyName("NoodoeID")]
    [Log(LogEventLevel.Information)]
    public string StationId { get; set; }

    [JsonPropertyName("queue_name")]
    public string QueueName { get; set; }

    [JsonPropertyName("agent_name")]
    [Log(LogEventLevel.Information)]
    public string AgentName { get; set; }

    /// <summary>
    /// This key is PascalCase, unlike the snake_case keys around it.
    /// </summary>
    [JsonPropertyName("SessionRedisKey")]
    public string SessionRedisKey { get; set; }

    [JsonPropertyName("endpoint_id")]
    public string EndpointId { get; set; }

    [JsonPropertyName("endpoint_name")]
    public string EndpointName { get; set; }

    [JsonPropertyName("endpoint_entrypoint")]
    public string EndpointEntrypoint { get; set; }

    [JsonPropertyName("customer_contactinfo")]
    public string CustomerContactinfo { get; set; }

    [JsonPropertyName("customer_name")]
    public string CustomerName { get; set; }

    [JsonPropertyName("interaction_sessionid")]
    public string InteractionSessionid { get; set; }

    [JsonPropertyName("queue_id")]
    public string QueueId { get; set; }

    /// <summary>
    /// InteractionPriority is an int: a missing key leaves it at 0. With System.Text.Json, a quoted
    /// number fails deserialization unless number handling is set to allow strings.
    /// </summary>
    [JsonPropertyName("interaction_priority")]
    public int InteractionPriority { get; set; }

    [JsonPropertyName("agent_firstname")]
    public string AgentFirstname { get; set; }

    [JsonPropertyName("agent_lastname")]
    public string AgentLastname { get; set; }
}
