/*
 * Writes each Serilog event as one line of compact JSON with the message already rendered. Fixed
 * "@" keys come first: timestamp, message, event id, then level, exception, trace and span when
 * present. Event properties follow with names given an upper-case first letter. Format adds the
 * line break; FormatEvent does the writing and can be called directly with any value formatter.
 */
using System.Globalization;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Compact;
using Serilog.Formatting.Json;

namespace Jalvorix.Utils.Core.Logging;

public class PascalCaseRenderedCompactJsonFormatter(JsonValueFormatter? valueFormatter = null) : ITextFormatter
{
    /// <summary>
    /// Reserved compact-JSON keys; user properties starting with '@' are escaped below so they
    /// cannot collide with these.
    /// </summary>
    const string TimestampPropertyName = "@t";
    const string RenderedMessagePropertyName = "@m";
    const string MessageTemplatePropertyName = "@mt";
    const string ExceptionPropertyName = "@x";
    const string LevelPropertyName = "@l";
    const string TraceIdPropertyName = "@tr";
    const string SpanIdPropertyName = "@sp";
    const string EventIdPropertyName = "@i";

    /// <summary>
    /// Without a caller-supplied formatter, structured values are written with their type tag under
    /// "$type".
    /// </summary>
    private readonly JsonValueFormatter _valueFormatter = valueFormatter ?? new JsonValueFormatter(typeTagName: "$type");

    /// <summary>Format the log event into the output.</summary>
    /// <param name="logEvent">The event to format.</param>
    /// <param name="output">The output.</param>
    public void Format(LogEvent logEvent, TextWriter output)
    {
        FormatEvent(logEvent, output, _valueFormatter);
        output.WriteLine();
    }

    /// <summary>Format the log event into the output.</summary>
    /// <param name="logEvent">The event to format.</param>
    /// <param name="output">The output.</param>
    public static void FormatEvent(LogEvent logEvent, TextWriter output, JsonValueFormatter valueFormatter)
    {
        ArgumentNullException.ThrowIfNull(logEvent);
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(valueFormatter);

        output.Write("{\"");
        output.Write(TimestampPropertyName);
        output.Write("\":\"");
        // Always UTC, in round-trip "O" form, regardless of the event's original offset.
        output.Write(logEvent.Timestamp.UtcDateTime.ToString("O"));

        output.Write("\",\"");
        output.Write(RenderedMessagePropertyName);
        output.Write("\":");
        // Rendering uses the invariant culture, so numbers and dates in the message do not vary
        // with the machine's locale.
        var message = logEvent.MessageTemplate.Render(logEvent.Properties, CultureInfo.InvariantCulture);
        JsonValueFormatter.WriteQuotedJsonString(message, output);

        output.Write(",\"");
        output.Write(EventIdPropertyName);
        output.Write("\":\"");
        var id = EventIdHash.Compute(logEvent.MessageTemplate.Text);
        // "x8" pads the hash of the template text to eight lowercase hex digits.
        output.Write(id.ToString("x8", CultureInfo.InvariantCulture));
        output.Write('"');

        // Information is the implied level, so "@l" is written only for other levels, as the enum
        // name such as "Warning".
        if (logEvent.Level != LogEventLevel.Information)
        {
            output.Write(",\"");
            output.Write(LevelPropertyName);
            output.Write("\":\"");
            output.Write(logEvent.Level);
            output.Write('\"');
        }

        if (logEvent.Exception is not null)
        {
            output.Write(",\"");
            output.Write(ExceptionPropertyName);
            output.Write("\":");
            var exceptionString = logEvent.Exception.ToString();
            JsonValueFormatter.WriteQuotedJsonString(exceptionString, output);
        }

        if (logEvent.TraceId is not null)
        {
            output.Write(",\"");
            output.Write(TraceIdPropertyName);
            output.Write("\":\"");
            output.Write(logEvent.TraceId.Value.ToHexString());
            output.Write('"');
        }

        if (logEvent.SpanId is not null)
        {
            output.Write(",\"");
            output.Write(SpanIdPropertyName);
            output.Write("\":\"");
            output.Write(logEvent.SpanId.Value.ToHexString());
            output.Write('"');
        }

        foreach (var property in logEvent.Properties)
        {
            var name = property.Key;
            // Examples: "@t" becomes "@@t", "userId" becomes "UserId", and the default branch
            // upper-cases a one-character name ("x" to "X") and leaves an empty name empty.
            switch (name.Length)
            {
                case > 0 when name[0] == '@':
                    // Escape first '@' by doubling
                    name = '@' + name;
                    break;
                case > 1 when !string.IsNullOrEmpty(name):
                    name = char.ToUpperInvariant(name[0]) + name[1..];
                    break;
                default:
                    name = name.ToUpperInvariant();
                    break;
            }

            output.Write(',');
            JsonValueFormatter.WriteQuotedJsonString(name, output);
            output.Write(':');
            // The value formatter writes the JSON value, including nested structures and any type
            // tag.
            valueFormatter.Format(property.Value, output);
        }

        output.Write('}');
    }
}
