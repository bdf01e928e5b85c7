/*
 * Request and response shapes for saving incidents and editing their notes. SaveIncidentRequest
 * maps several properties onto fixed JSON names such as fkProblem and MgrNotified, and marks
 * selected properties with the Log attribute inside a LogFilterEnabled class. It also nests a flat
 * record of station, connector, session and contact data. The save response returns the stored
 * incident, if any, inside the shared envelope.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class SaveIncidentResponse : Response
{
    /// <summary>
    /// Null when the response carries no incident.
    /// </summary>
    public Incident? Incident { get; set; }
}

[LogFilterEnabled]
public class SaveIncidentRequest
{
    /// <summary>
    /// Dynamic field values; null is allowed.
    /// </summary>
    public IEnumerable<Field>? Fields { get; set; }

    /// <summary>
    /// Serialized as fkProblem instead of the property name; IssueId, LaneId, LotId and
    /// CallMatchingGroupId below are renamed the same way.
    /// </summary>
    [JsonPropertyName("fkProblem")]
    [Log]
    public long ProblemId { get; set; }

    [JsonPropertyName("fkIssue")]
    [Log]
    public long IssueId { get; set; }

    [JsonPropertyName("fkLane")]
    [Log]
    public long LaneId { get; set; }

    [JsonPropertyName("fkLot")]
    [Log]
    public long LotId { get; set; }

    /// <summary>
    /// Nullable, so it can stay unset, while the other foreign keys are plain longs that default to
    /// 0.
    /// </summary>
    [JsonPropertyName("fkCallMatchingGroup")]
    public long? CallMatchingGroupId { get; set; }

    /// <summary>
    /// The duration and count fields are plain ints that default to 0; their units are not defined
    /// here.
    /// </summary>
    [Log]
    public int WrapupDuration { get; set; }

    /// <summary>
    /// Nullable times stay null when not supplied.
    /// </summary>
    [Log]
    public DateTime? HangupTime { get; set; }
    
    /// <summary>
    /// The JSON name AgentSIP differs in casing from the property name; it must keep exactly this
    /// form.
    /// </summary>
    [JsonPropertyName("AgentSIP")]
    [Log]
    public string? AgentSip { get; set; }

    [Log]
    public string? AgentName { get; set; }

    [Log]
    public string? Caller { get; set; }

    [Log]
    public int CallDuration { get; set; }

    [Log]
    public bool GateVend { get; set; }

    /// <summary>
    /// Sent as MgrNotified; unlike GateVend above, this flag has no Log attribute.
    /// </summary>
    [JsonPropertyName("MgrNotified")]
    public bool ManagerNotified { get; set; }

    [Log]
    public DateTime? WrapupTime { get; set; }

    [Log]
    public int InQueue { get; set; }

    [Log]
    public string? CallId { get; set; }

    [Log]
    public DateTime? SessionIdTime { get; set; }

    [Log]
    public string? SessionId { get; set; }

    [Log]
    public string? CallSource { get; set; }

    /// <summary>
    /// The conference id is kept as text here, whereas FindVoiceBotConferenceIdResponse holds it as
    /// a Guid.
    /// </summary>
    public string? VoiceBotConferenceId { get; set; }

    /// <summary>
    /// A nullable bool has three states: not reported, true and false.
    /// </summary>
    public bool? IsCallClosedByAgent { get; set; }

    [Log]
    public string? NoodoeStationId { get; set; }
    /// <summary>
    /// These station action flags and the nested station info below have no Log attribute.
    /// </summary>
    public bool NoodoeStationChargeStarted { get; set; }
    public bool NoodoeStationChargeStopped { get; set; }
    public bool NoodoeStationReseted { get; set; }
    public string? NoodoeStationMaintenaceModeLastAction { get; set; }
    public bool IsTransferred { get; set; }
    public NoodoeStationInfo? NoodoeStationInfo { get; set; }
}

/// <summary>
/// Flat snapshot of site, station, port, connector, charging session and contact data; every field
/// is optional except the maintenance mode flag.
/// </summary>
public class NoodoeStationInfo
{
    public string? SiteId { get; set; }
    public string? SiteName { get; set; }
    public string? SiteCountry { get; set; }
    public string? SiteState { get; set; }
    public string? SiteAddress { get; set; }
    public string? SiteDescription { get; set; }
    public string? SiteAccessType { get; set; }
    public string? StationID { get; set; }
    public string? StationSerialNumber { get; set; }
    public bool StationMaintenanceMode { get; set; }
    public string? StationPortID { get; set; }
    public string? StationPortStatus { get; set; }
    public double? StationPortAmperage { get; set; }
    public double? StationPortVoltage { get; set; }
    public string? ConnectorType { get; set; }
    public string? ConnectorDescription { get; set; }
    public string? ConnectorPowerType { get; set; }
    public double? ConnectorMaxAmperage { get; set; }
    public double? ConnectorMaxVoltage { get; set; }
    public string? ChargeSessionID { get; set; }
    /// <summary>
    /// Time values are held as double numbers; their unit and epoch are not defined here.
    /// </summary>
    public double? SessionStartTime { get; set; }
    public double? SessionEndTime { get; set; }
    public string? DriverEmail { get; set; }
    public double? ChargeDuration { get; set; }
    public double? EnergyDelivered { get; set; }
    public double? PlugInTime { get; set; }
    public double? PlugOutTime { get; set; }
    public double? OccupancyStartTime { get; set; }
    public double? OccupancyEndTime { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactName { get; set; }
    public string? ContactPhone { get; set; }
}

/// <summary>
/// Carries both the new and the previous notes text, plus the agent name and a SendAlert flag.
/// </summary>
public class UpdateIncidentNotesRequest
{
    public long IncidentId { get; set; }
    public string? Notes { get; set; }
    public string? AgentName { get; set; }
    public string? OldNotes { get; set; }
    public bool SendAlert { get; set; }
}

public class HistoryReportParams
{
    public IEnumerable<Field>? DynamicFields { get; set; }
}
