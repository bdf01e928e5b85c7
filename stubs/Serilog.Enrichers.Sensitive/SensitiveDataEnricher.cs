// Stand-in for the Serilog.Enrichers.Sensitive package (not served here): an enricher that replaces the
// values of the named properties with the mask, and runs the masking operators over every string value.
using System.Text.RegularExpressions;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Enrichers.Sensitive;

public interface IMaskingOperator
{
    string Mask(string input, string mask);
}

public abstract class RegexMaskingOperator : IMaskingOperator
{
    private readonly Regex _regex;

    protected RegexMaskingOperator(string regexString, RegexOptions options)
    {
        _regex = new Regex(regexString, options);
    }

    protected virtual string PreprocessMask(string mask) => mask;

    public string Mask(string input, string mask) => _regex.Replace(input, PreprocessMask(mask));
}

public class MaskProperty
{
    public string Name { get; set; } = string.Empty;
}

public class SensitiveDataEnricherOptions
{
    public List<IMaskingOperator> MaskingOperators { get; } = new();

    public string MaskValue { get; set; } = "***MASKED***";

    public List<MaskProperty> MaskProperties { get; } = new();
}

public class SensitiveDataEnricher : ILogEventEnricher
{
    private readonly SensitiveDataEnricherOptions _options;

    public SensitiveDataEnricher(SensitiveDataEnricherOptions options)
    {
        _options = options;
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        foreach (var property in logEvent.Properties.ToList())
        {
            logEvent.AddOrUpdateProperty(new LogEventProperty(property.Key, Mask(property.Key, property.Value)));
        }
    }

    private bool IsMasked(string name) =>
        _options.MaskProperties.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    private LogEventPropertyValue Mask(string name, LogEventPropertyValue value)
    {
        if (IsMasked(name))
        {
            return new ScalarValue(_options.MaskValue);
        }

        return value switch
        {
            ScalarValue { Value: string text } => new ScalarValue(
                _options.MaskingOperators.Aggregate(text, (current, op) => op.Mask(current, _options.MaskValue))),
            StructureValue structure => new StructureValue(
                structure.Properties.Select(p => new LogEventProperty(p.Name, Mask(p.Name, p.Value))), structure.TypeTag),
            SequenceValue sequence => new SequenceValue(sequence.Elements.Select(e => Mask(string.Empty, e))),
            DictionaryValue dictionary => new DictionaryValue(dictionary.Elements.Select(e =>
                new KeyValuePair<ScalarValue, LogEventPropertyValue>(e.Key, Mask(e.Key.Value?.ToString() ?? string.Empty, e.Value)))),
            _ => value
        };
    }
}

public static class SensitiveDataEnricherConfigurationExtensions
{
    public static LoggerConfiguration WithSensitiveDataMasking(this LoggerEnrichmentConfiguration loggerConfiguration,
        Action<SensitiveDataEnricherOptions> configure)
    {
        var options = new SensitiveDataEnricherOptions();
        configure(options);
        return loggerConfiguration.With(new SensitiveDataEnricher(options));
    }
}
