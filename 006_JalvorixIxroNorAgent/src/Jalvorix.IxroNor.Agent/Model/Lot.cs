/*
 * Lot holds one location's settings: names, rule set, time zone, address parts, revenue-control
 * and DVR connection data, and several provider integration groups. Each integration group is made
 * of a location id, an enabled flag and, in most groups, a default time frame. The class
 * implements ISafeDeleteEntitySupport alongside the IsDeleted flag. JSON keys such as lotName,
 * fkRuleSet, uState and the dvr names are mapped onto differently named properties, so payloads
 * must use those keys.
 */
using System;
using System.Text.Json.Serialization;
using Serilog.Events;
using Jalvorix.IxroNor.Agent.Infrastructure.Converters;
using Jalvorix.IxroNor.Common.Logging;
using Jalvorix.IxroNor.DvrSdk;

namespace Jalvorix.IxroNor.Agent.Model;

[LogFilterEnabled]
public class Lot : EntityBase, ISafeDeleteEntitySupport
{
    [JsonPropertyName("lotName")]
    [Log(LogEventLevel.Information)]
    public string Name { get; set; }

    [JsonPropertyName("lotNumber")]
    [Log(LogEventLevel.Information)]
    public string Number { get; set; }
    
    [Log(LogEventLevel.Information)]
    public string DisplayName { get; set; }
    
    public bool IsActive  { get; set; }
    
    public bool IsDeleted { get; set; }

    [JsonPropertyName("fkRuleSet")]
    [Log(LogEventLevel.Information)]
    public long RuleSetId { get; set; }

    public string? AnalogGateVendCode { get; set; }
    
    public string? TimeZone { get; set; }
    
    public string? ConfluenceId { get; set; }

    public string? DefaultView { get; set; }
    
    public string RevenueClientSettings { get; set; }
    
    [JsonPropertyName("fkRevenueControlManufacturer")]
    public long? RevenueControlManufacturerId { get; set; }
    
    /// <summary>
    /// This property is excluded from JSON, so only RevenueControlManufacturerId travels in the
    /// payload and deserialization leaves this object null.
    /// </summary>
    [JsonIgnore]
    public RevenueControl? RevenueControlManufacturer { get; set; }
    
    public bool RevenueControlEnabled { get; set; }
    
    public bool RevenueControlBehindGateway { get; set; }
    
    public string? RevenueControlGatewayId { get; set; }
    public string? RevenueControlReserveGatewayId { get; set; }
    
    public long? ParkonectId { get; set; }
    
    public string? ParkonectUsername { get; set; }
    
    public string? ParkonectPassword { get; set; }
    
    public string? DvrManufacturer { get; set; }
    
    [JsonPropertyName("dvrWebIP")]
    public string? DvrIp { get; set; }
    
    [JsonPropertyName("dvrUserName")]
    public string? DvrUser { get; set; }
    
    [JsonPropertyName("dvrPwd")]
    public string? DvrPassword { get; set; }
    
    /// <summary>
    /// The 37777 default survives only when the payload omits dvrWebPort. An explicit null in the
    /// JSON replaces it with null.
    /// </summary>
    [JsonPropertyName("dvrWebPort")]
    public ushort? DvrPort { get; set; } = 37777;

    [JsonPropertyName("fkSalesRegion")]
    public long? RegionId { get; set; }
    
    public string Street { get; set; }
    public string City { get; set; }

    [JsonPropertyName("uState")]
    public string State { get; set; }
    public string Zip { get; set; }

    /// <summary>
    /// The four parts are joined with single spaces and never trimmed. A null City therefore gives,
    /// for example, "1 Main St  NY 10001" with a double space.
    /// </summary>
    [JsonIgnore]
    public string Address => $"{Street} {City} {State} {Zip}";
    
    public string OcraLocationId { get; set; }
    
    public bool OcraEnabled { get; set; }
    
    public string OcraDefaultTimeFrame { get; set; }
    
    public string MitteLocationId { get; set; }
    
    public bool MitteEnabled { get; set; }
    
    public string MitteDefaultTimeFrame { get; set; }
    
    public bool VideoRecordingEnabled { get; set; }

    public bool IsVoiceBotEnabled { get; set; }

    public string NoodoeLocationId { get; set; }
    
    public bool NoodoeEnabled { get; set; }

    public string? DvrSerialNumber { get; set; }

    /// <summary>
    /// The connection type is serialized by enum member name rather than by number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ConnectType? DvrConnectionType { get; set; }

    public string ParkchirpLocationId { get; set; }
    public bool ParkchirpEnabled { get; set; }
    public string ParkchirpDefaultTimeFrame { get; set; }

    // Inex LPR
    public string InexLPRLocationId { get; set; }
    public bool InexLPREnabled { get; set; }
    public string InexLPRDefaultTimeFrame { get; set; }

    public int? AxxonDomainId { get; set; }
    public bool ParkingBaseEnabled { get; set; }
}
