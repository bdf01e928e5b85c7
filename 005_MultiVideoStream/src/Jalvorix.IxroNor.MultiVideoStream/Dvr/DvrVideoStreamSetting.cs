/*
 * Holds the connection and recording settings for one DVR stream. Each property except Password
 * carries a Log attribute at Information level.
 */
using Jalvorix.IxroNor.Common.Logging;
using Jalvorix.IxroNor.DvrSdk;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr;

[LogFilterEnabled]
public class DvrVideoStreamSetting : VideoStreamSettingBase
{
    /// <summary>
    /// Appended to saved-video file names. It matches the MP4 data type chosen when SaveVideo is
    /// set.
    /// </summary>
    public const string Extension = ".mp4";

    [Log(Serilog.Events.LogEventLevel.Information)]
    public string? Manufacturer { get; set; } 

    [Log(Serilog.Events.LogEventLevel.Information)]
    public string? WebIp { get; set; } 

    [Log(Serilog.Events.LogEventLevel.Information)]
    public string? UserName { get; set; } 
    
    public string? Password  { get; set; } 
    
    [Log(Serilog.Events.LogEventLevel.Information)]
    public ushort Port { get; set; }

    [Log(Serilog.Events.LogEventLevel.Information)]
    public int Channel { get; set; } = 1;
    
    [Log(Serilog.Events.LogEventLevel.Information)]
    public long LotId { get; set; }
    
    [Log(Serilog.Events.LogEventLevel.Information)]
    public string? CallId { get; set; }
    
    [Log(Serilog.Events.LogEventLevel.Information)]
    public ConnectType? ConnectType { get; set; }
    
    [Log(Serilog.Events.LogEventLevel.Information)]
    public bool SaveVideo { get; set; }
    
    [Log(Serilog.Events.LogEventLevel.Information)]
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Requires a non-null address, password, user name and manufacturer, and a non-zero Port.
    /// Empty or whitespace-only strings still pass, and Channel is not checked.
    /// </summary>
    public bool IsValid => 
        WebIp is not null &&
        Password is not null && 
        UserName is not null &&
        Port != 0 && 
        Manufacturer is not null;
}
