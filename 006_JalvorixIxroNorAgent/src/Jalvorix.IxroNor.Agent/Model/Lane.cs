/*
 * Lane is a lane record of a lot: number, type, lot key, phone and device identifiers, gate vend
 * code, an optional external lane id and video stream configuration. Video_Settings holds the raw
 * JSON text that VideoSettings parses on demand with LaneJsonOptions.JsonOptions. The integer
 * VideoStreamDirection is exposed as the enum through VideoStreamDirectionEnum.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog.Events;
using Jalvorix.IxroNor.Agent.Model.Converters;
using Jalvorix.IxroNor.Agent.Model.LaneVideoSettings;
using Jalvorix.IxroNor.Common.Logging;
using VideoStreamDirection = Jalvorix.IxroNor.MultiVideoStream.WebRtc.VideoStreamDirection;

namespace Jalvorix.IxroNor.Agent.Model;

[LogFilterEnabled]
public class Lane : EntityBase
{
    public bool IsActive { get; set; }

    public bool IsOcrLane { get; set; }
    
    [JsonPropertyName("Lane_Number")]
    [Log(LogEventLevel.Information)]
    public int? Number { get; set; }
    
    [JsonPropertyName("Lane_Type")]
    [Log(LogEventLevel.Information)]
    public string Type { get; set; }
    
    [JsonPropertyName("fkLot")]
    [Log(LogEventLevel.Information)]
    public long LotId { get; set; }

    public string? FacilityLaneCode { get; set; }
    
    public string? VoicePlatformDeviceId { get; set; }
    
    [Log(LogEventLevel.Information)]
    public string? PhoneNumber { get; set; }
    
    [JsonPropertyName("Gate_Vend_Code")]
    public string? VendGateCode { get; set; } 
    
    public string? TerminateCallTone { get; set; }
    
    public int? InexLaneId { get; set; }
    
    public int? VideoStreamDirection { get; set; }

    /// <summary>
    ///     Жесткие настройки видеопотоков на шлюзе.
    /// </summary>
    /// <example>
    /// [
    ///   {
    ///         "streamName": "Photos",
    ///         "format": "H264",
    ///         "width": 1920,
    ///         "height": 1080
    ///     }
    /// ]
    /// </example>
    public string? Video_Settings { get; set; }

    [NotMapped]
    [JsonIgnore]
    public List<LaneVideoSettingsBase> VideoSettings {
        get
        {
            // Null, empty or whitespace text gives an empty list. A JSON literal null also ends as
            // an empty list through ?? [], so callers never receive null. A new list is built on
            // each read, so changes to it are not written back to Video_Settings.
            var videoSettings = string.IsNullOrWhiteSpace(Video_Settings) 
                ? new List<LaneVideoSettingsBase>()
                : JsonSerializer.Deserialize<List<LaneVideoSettingsBase>>(Video_Settings, LaneJsonOptions.JsonOptions) ?? [];

            return videoSettings;
        }
    }
    
    [JsonIgnore]
    public VideoStreamDirection? VideoStreamDirectionEnum => (VideoStreamDirection?)VideoStreamDirection;
}
