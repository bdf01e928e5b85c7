/*
 * Issue is a rule entry under a problem, linked through fkProblem. It has switches for active,
 * notify, gate vend and the four charging-station actions, plus two lists kept as JSON text.
 * Fields and PowerAutomateIntegrations are excluded from serialization and rebuilt from their Json
 * string properties on every read.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.Model;

public class Issue : EntityBase
{
    [JsonPropertyName("IssueName")]
    public string Name { get; set; }
    
    [JsonPropertyName("fkProblem")]
    public long ProblemId { get; set; }

    [JsonIgnore]
    public Problem Problem { get; set; }
    
    public bool IsActive { get; set; }
    
    public bool IsNotify { get; set; }
    
    public bool GateVend { get; set; }
    
    public string? RuleDescription { get; set; }

    public int SortOrder { get; set; }
    
    public string? FieldsJson { get; set; }

    [JsonIgnore]
    public IEnumerable<Field> Fields
    {
        // Each get deserializes afresh, so editing the returned sequence leaves FieldsJson
        // unchanged; assign the sequence back to persist it. Setting null stores the text "null",
        // which deserializes back to null.
        get => FieldsJson == null ? null : JsonSerializer.Deserialize<IEnumerable<Field>>(FieldsJson);
        set => FieldsJson = JsonSerializer.Serialize(value);
    }
    
    public bool PowerAutomate { get; set; }

    public string? PowerAutomateIntegrationsJson { get; set; }

    /// <summary>
    /// This property is read-only and changes only when PowerAutomateIntegrationsJson is set. Null
    /// text yields null, and each read builds a new sequence.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<PowerAutomateIntegrationJsonModel> PowerAutomateIntegrations => PowerAutomateIntegrationsJson == null ? null : JsonSerializer.Deserialize<IEnumerable<PowerAutomateIntegrationJsonModel>>(PowerAutomateIntegrationsJson);

    public bool StartChargingEnabled { get; set; }
    public bool StopChargingEnabled { get; set; }
    public bool MaintenanceModeEnabled { get; set; }
    public bool ResetStationEnabled { get; set; }

    public class PowerAutomateIntegrationJsonModel
    {
        public long Id { get; set; }
    }
}
