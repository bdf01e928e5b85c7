/*
 * Incident is a stored record of one call-related case. It holds nullable foreign keys to the lot,
 * lane, issue, problem, agent, manager and call matching group, along with call timing values,
 * caller and session identifiers, and flags for gate vend, transfer and charging-station actions.
 * The JSON keys with the fk prefix map onto properties ending in Id, so serialized payloads keep
 * the fkX names. Most call fields carry Log at Information level under the class-level
 * LogFilterEnabled marker. ManagerId, Notes, CallSource and the charging flags carry no Log
 * attribute.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog.Events;
using Jalvorix.IxroNor.Agent.Infrastructure.Converters;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model;

[LogFilterEnabled]
public class Incident : EntityBase
{
    [JsonPropertyName("fkLot")]
    [Log(LogEventLevel.Information)]
    public long? LotId { get; set; }
    
    [JsonPropertyName("fkLane")]
    [Log(LogEventLevel.Information)]
    public long? LaneId { get; set; }
    
    [JsonPropertyName("fkIssue")]
    [Log(LogEventLevel.Information)]
    public long? IssueId { get; set; }
    
    [JsonPropertyName("fkProblem")]
    [Log(LogEventLevel.Information)]
    public long? ProblemId { get; set; }
    
    [JsonPropertyName("fkAgent")]
    [Log(LogEventLevel.Information)]
    public long? AgentId { get; set; }
    
    /// <summary>
    /// Unlike the keys above, ManagerId and CallMatchingGroupId have no Log attribute.
    /// </summary>
    [JsonPropertyName("fkManager")]
    public long? ManagerId { get; set; }    

    [JsonPropertyName("fkCallMatchingGroup")]
    public long? CallMatchingGroupId { get; set; }

    [Log(LogEventLevel.Information)]
    public DateTime? SessionIdTime { get; set; }
    
    [Log(LogEventLevel.Information)]
    public DateTime? CallTime { get; set; }

    [Log(LogEventLevel.Information)]
    public DateTime? Hangup { get; set; }

    [Log(LogEventLevel.Information)]
    public long? InQueue { get; set; }

    [Log(LogEventLevel.Information)]
    public long? Duration { get; set; }

    [Log(LogEventLevel.Information)]
    public long? Wrapup { get; set; }

    [Log(LogEventLevel.Information)]
    public long? TotalDuration { get; set; }

    [Log(LogEventLevel.Information)]
    public string Caller { get; set; }

    [Log(LogEventLevel.Information)]
    public string CallId { get; set; }

    [Log(LogEventLevel.Information)]
    public string SessionId { get; set; }

    [Log(LogEventLevel.Information)]
    public bool? GateVend { get; set; }

    /// <summary>
    /// This value is read and written under the JSON key MgrNotified, not ManagerNotified.
    /// </summary>
    [JsonPropertyName("MgrNotified")]
    public bool? ManagerNotified { get; set; }

    public string Notes { get; set; }
    public string CallSource { get; set; }

    /// <summary>
    /// This value is parsed through StringToGuidConverter instead of the serializer's default Guid
    /// handling.
    /// </summary>
    [JsonConverter(typeof(StringToGuidConverter))]
    public Guid? VoiceBotConferenceId { get; set; }
    public bool? IsCallClosedByAgent { get; set; }

    [Log(LogEventLevel.Information)]
    public string? NoodoeStationId { get; set; }
    /// <summary>
    /// These charging-station flags are non-nullable, so they read false when the payload omits
    /// them, unlike the nullable bools above.
    /// </summary>
    public bool NoodoeStationChargeStarted { get; set; }  
    public bool NoodoeStationChargeStopped { get; set; }    
    public bool NoodoeStationReseted { get; set; }
    public string? NoodoeStationMaintenaceModeLastAction { get; set; }  

    public bool IsTransferred { get; set; }
}
