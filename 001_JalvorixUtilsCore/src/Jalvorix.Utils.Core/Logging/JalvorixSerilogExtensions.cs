/*
 * Builds the process-wide Serilog logger from configuration and hooks it into a host builder or a
 * logging builder. Unless an existing "Serilog" section is to be used,
 * ConfigureLoggerConfiguration writes a complete Serilog section into the supplied IConfiguration:
 * sink assemblies, minimum levels, one WriteTo entry per enabled target, enrichers and then any
 * overrides. ReadFrom.Configuration then builds from that section. Environment and App properties,
 * masking of sensitive values and the caller's callback are then layered on top. Both public entry
 * points assign the static Log.Logger before registering Serilog.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Enrichers.Sensitive;
using Jalvorix.Utils.Core.Extensions;

namespace Jalvorix.Utils.Core.Logging;

public static class JalvorixSerilogExtensions
{
    public static void UseJalvorixSerilog(this IHostBuilder builder, IConfiguration configuration, JalvorixLoggingSettings? loggingSettings = null, Action<LoggerConfiguration>? configureOptions = null)
    {
        // Missing ENVIRONMENT defaults to "LOCAL"; the value becomes the Environment property on
        // every event and is logged once at startup.
        var environmentName = Environment.GetEnvironmentVariable("ENVIRONMENT") ?? "LOCAL";

        var config = ConfigureLoggerConfiguration(configuration, environmentName, loggingSettings, configureOptions);

        // Must precede UseSerilog: with no logger argument it uses the static Log.Logger assigned
        // here.
        Log.Logger = config.CreateLogger();

        builder.UseSerilog();

        Log.Logger.Information("ENVIRONMENT: " + environmentName);
    }

    public static void AddJalvorixSerilog(this ILoggingBuilder builder, IConfiguration configuration, JalvorixLoggingSettings? loggingSettings = null, Action<LoggerConfiguration>? configureOptions = null)
    {
        var environmentName = Environment.GetEnvironmentVariable("ENVIRONMENT") ?? "LOCAL";

        var config = ConfigureLoggerConfiguration(configuration, environmentName, loggingSettings, configureOptions);

        Log.Logger = config.CreateLogger();

        // AddSerilog without a logger argument falls back to the static Log.Logger, so the
        // assignment above must come first.
        builder.AddSerilog();

        Log.Logger.Information("ENVIRONMENT: " + environmentName);
    }

    private static LoggerConfiguration ConfigureLoggerConfiguration(IConfiguration configuration, string environmentName, JalvorixLoggingSettings? loggingSettings = null, Action<LoggerConfiguration>? configureOptions = null)
    {
        // Caller-supplied settings are the base. The section is bound over them only when it
        // yields a non-null object, so only keys present in configuration replace the caller's
        // values.
        var jalvorixLoggingSettings = loggingSettings ?? new JalvorixLoggingSettings();
        var jalvorixLoggingSection = configuration.GetSection(JalvorixLoggingSettings.JalvorixLoggingSettingsSectionName);
        if (jalvorixLoggingSection.Get<JalvorixLoggingSettings>() != null)
            jalvorixLoggingSection.Bind(jalvorixLoggingSettings);

        // The Serilog section is generated when UseSerilogSection is false or none exists.
        // Otherwise the existing section is read as is and Overrides are ignored. Values are
        // written into the live IConfiguration, so later readers see them, and existing Serilog
        // keys not written here stay in place.
        if (jalvorixLoggingSettings.UseSerilogSection == false
            || configuration.GetSection("Serilog").Exists() == false)
        {
            // The Using entries let ReadFrom.Configuration load the sink assemblies and find the
            // Console, Elasticsearch and OpenSearch methods by name.
            configuration["Serilog:Using:0"] = "Serilog.Sinks.Console";
            configuration["Serilog:Using:1"] = "Serilog.Sinks.Elasticsearch";
            configuration["Serilog:Using:2"] = "Serilog.Sinks.OpenSearch";

            configuration["Serilog:MinimumLevel:Default"] = "Information";
            // Microsoft and System sources are limited to Error while everything else logs from
            // Information.
            configuration["Serilog:MinimumLevel:Override:Microsoft"] = "Error";
            configuration["Serilog:MinimumLevel:Override:System"] = "Error";

            // Counts enabled sinks so WriteTo indexes stay contiguous: with the console off and
            // Elastic on, Elastic becomes WriteTo:0. The file sink is last and does not advance
            // the count.
            var writeToIdx = 0;
            if (jalvorixLoggingSettings.ConsoleTargetEnabled)
            {
                configuration[$"Serilog:WriteTo:{writeToIdx}:Name"] = "Console";
                if (jalvorixLoggingSettings.RenderJsonFormat)
                {
                    // The formatter is given as an assembly-qualified type name, which the
                    // settings reader instantiates.
                    configuration[$"Serilog:WriteTo:{writeToIdx}:Args:formatter"] =
                        $"Jalvorix.Utils.Core.Logging.PascalCaseRenderedCompactJsonFormatter, Jalvorix.Utils.Core";
                }
                else
                {
                    configuration[$"Serilog:WriteTo:{writeToIdx}:Args:theme"] =
                        $"Serilog.Sinks.SystemConsole.Themes.SystemConsoleTheme::Colored, Serilog.Sinks.Console";
                    configuration[$"Serilog:WriteTo:{writeToIdx}:Args:outputTemplate"] =
                        jalvorixLoggingSettings.OutputTemplate;
                }

                writeToIdx++;
            }

            if (jalvorixLoggingSettings.ElasticTargetEnabled)
            {
                configuration[$"Serilog:WriteTo:{writeToIdx}:Name"] = "Elasticsearch";
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:nodeUris"] =
                    jalvorixLoggingSettings.ElasticServiceUrl;
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:connectionGlobalHeaders"] =
                    jalvorixLoggingSettings.ElasticConnectionGlobalHeaders;
                // For example, prefix "app-" plus format "{0:yyyy.MM}" gives "app-{0:yyyy.MM}".
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:indexFormat"] =
                    jalvorixLoggingSettings.ElasticIndexNamePrefix + jalvorixLoggingSettings.ElasticIndexFormat;
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:bufferBaseFilename"] =
                    jalvorixLoggingSettings.ElasticBufferBaseFilename;
                writeToIdx++;
            }

            if (jalvorixLoggingSettings.OpenSearchTargetEnabled)
            {
                configuration[$"Serilog:WriteTo:{writeToIdx}:Name"] = "OpenSearch";
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:nodeUris"] =
                    jalvorixLoggingSettings.OpenSearchServiceUrl;
                configuration[
                        $"Serilog:WriteTo:{writeToIdx}:Args:connectionGlobalHeaders"] =
                    jalvorixLoggingSettings.OpenSearchConnectionGlobalHeaders;
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:indexFormat"] =
                    jalvorixLoggingSettings.OpenSearchIndexNamePrefix +
                    jalvorixLoggingSettings.OpenSearchIndexFormat;
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:bufferBaseFilename"] =
                    jalvorixLoggingSettings.OpenSearchBufferBaseFilename;
                writeToIdx++;
            }

            if (jalvorixLoggingSettings.FileTargetEnabled)
            {
                // The fallback is the name of the assembly holding this code, not the host
                // application's.
                var fileName = jalvorixLoggingSettings.FileName ?? Assembly.GetExecutingAssembly().GetName().Name;
                configuration[$"Serilog:WriteTo:{writeToIdx}:Name"] = "File";
                // Produces <base directory>/logs/<name>-.log; with a Day rolling interval the File
                // sink inserts the date between "-" and ".log".
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:path"] =
                    Path.Combine(AppContext.BaseDirectory, "logs") + "/" + fileName + "-.log";
                configuration[$"Serilog:WriteTo:{writeToIdx}:Args:rollingInterval"] = "Day";

                if (jalvorixLoggingSettings.RenderJsonFormat)
                {
                    configuration[$"Serilog:WriteTo:{writeToIdx}:Args:formatter"] =
                        $"Jalvorix.Utils.Core.Logging.PascalCaseRenderedCompactJsonFormatter, Jalvorix.Utils.Core";
                }
                else
                {
                    configuration[$"Serilog:WriteTo:{writeToIdx}:Args:outputTemplate"] =
                        jalvorixLoggingSettings.OutputTemplate;
                }
            }

            // Enrichers
            configuration["Serilog:Enrich:0"] = "FromLogContext";
            // ProcessId and ThreadId feed the PID-/TID- fields of the default output template.
            configuration["Serilog:Enrich:1"] = "WithMachineName";
            configuration["Serilog:Enrich:2"] = "WithProcessId";
            configuration["Serilog:Enrich:3"] = "WithThreadId";
            configuration["Serilog:Enrich:4"] = "WithSpan";

            foreach (var key in jalvorixLoggingSettings.Overrides.Keys)
            {
                // Applied after every generated key, so an override replaces any value written
                // above.
                configuration[key.Replace("-", ":")] = jalvorixLoggingSettings.Overrides[key];
            }
        }

        // Reads whichever Serilog section exists at this point, the original or the one just
        // generated.
        var config = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration);

        // Added in code on both paths, so the generated section and a user-supplied one both get
        // Environment; App is added only when AppName is non-empty.
        config.Enrich.WithProperty("Environment", environmentName);

        if (string.IsNullOrEmpty(jalvorixLoggingSettings.AppName) == false)
        {
            config.Enrich.WithProperty("App", jalvorixLoggingSettings.AppName);
        }

        if (jalvorixLoggingSettings.MaskSensitiveProps)
        {
            config.Enrich.WithSensitiveDataMasking(options =>
            {
                // Clearing first means only the operators and property names added below are
                // active, with the eight-asterisk mask.
                options.MaskingOperators.Clear();
                options.MaskValue = "********";
                options.MaskProperties.Clear();
                // A null list leaves the enricher with no properties and no operators, so nothing
                // is masked.
                if (jalvorixLoggingSettings.SensitiveProps != null)
                {
                    options.MaskProperties.AddRange(jalvorixLoggingSettings.SensitiveProps.Distinct().Select(sp =>
                        new MaskProperty
                        {
                            Name = sp
                        }));
                    // One regex operator per distinct name. For "Password", "?password=abc&x=1"
                    // becomes "?Password=********&x=1", because the match is case-insensitive and
                    // the key is rewritten with the configured casing.
                    jalvorixLoggingSettings.SensitiveProps.Distinct().ForEach(key =>
                    {
                        options.MaskingOperators.Add(new InlineUrlSecretMaskingOperator(key));
                    });
                }
            });
        }

        // The caller's callback runs last, so it can add sinks or enrichers on top of everything
        // above.
        configureOptions?.Invoke(config);

        return config;
    }
}
