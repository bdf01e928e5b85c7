/*
 * Options bound from the "JalvorixLogging" configuration section that drive the generated Serilog
 * setup in JalvorixSerilogExtensions.
 */
namespace Jalvorix.Utils.Core.Logging;

public class JalvorixLoggingSettings
{
    /// <summary>
    /// Section read by ConfigureLoggerConfiguration; keys present there are bound over these
    /// defaults or over caller-supplied settings.
    /// </summary>
    public const string JalvorixLoggingSettingsSectionName = "JalvorixLogging";
    /// <summary>
    /// Used by the console and file sinks only when RenderJsonFormat is false; App, Environment,
    /// ProcessId and ThreadId come from enrichers added in JalvorixSerilogExtensions.
    /// </summary>
    private const string DefaultOutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}|{App}|{Level:u3}|{Message:lj} {Exception}|{TraceId}|{Environment}|PID-{ProcessId}|TID-{ThreadId}{NewLine}";

    public bool UseSerilogSection { get; set; } = true;
    public bool FileTargetEnabled { get; set; } = false;
    public bool RenderJsonFormat { get; set; } = true;
    public bool ConsoleTargetEnabled { get; set; } = true;
    public string? FileName { get; set; }
    public string? AppName { get; set; }
    public string OutputTemplate { get; set; } = DefaultOutputTemplate;
    /// <summary>
    /// Keys use '-' instead of ':', so "Serilog-MinimumLevel-Default" sets
    /// "Serilog:MinimumLevel:Default"; they are applied only when the Serilog section is generated.
    /// </summary>
    public Dictionary<string, string> Overrides { get; set; } = new();
    public bool MaskSensitiveProps { get; set; } = true;
    /// <summary>
    /// Each name masks a log property of that name and also the same-named query parameter inside
    /// logged text.
    /// </summary>
    public string[] SensitiveProps { get; set; } = ["Password", "Secret", "Key", "ClientSecret"];
    public bool ElasticTargetEnabled { get; set; } = false;
    public string? ElasticServiceUrl { get; set; }
    public string? ElasticConnectionGlobalHeaders { get; set; }
    /// <summary>
    /// Prefix and format are concatenated into the sink's single indexFormat argument.
    /// </summary>
    public string? ElasticIndexNamePrefix { get; set; }
    public string? ElasticIndexFormat { get; set; }
    public string? ElasticBufferBaseFilename { get; set; }
    public bool OpenSearchTargetEnabled { get; set; } = false;
    public string? OpenSearchServiceUrl { get; set; }
    public string? OpenSearchConnectionGlobalHeaders { get; set; }
    public string? OpenSearchIndexNamePrefix { get; set; }
    public string? OpenSearchIndexFormat { get; set; }
    public string? OpenSearchBufferBaseFilename { get; set; }
}
