// Stand-in for the Serilog.Sinks.OpenSearch package (not served here): `WriteTo.OpenSearch(...)`, the sink that
// Jalvorix.Utils.Core's default Serilog section names with the string arguments nodeUris, connectionGlobalHeaders,
// indexFormat and bufferBaseFilename. Events are sent in batches (Serilog's own batching) to the bulk API of the
// first node in nodeUris (';' or ',' separated), `POST {node}/_bulk`, each into the index that indexFormat names
// once formatted with the event's timestamp ("app-{0:yyyy.MM}" gives "app-2026.01"; lower-cased, as index names
// must be; "logs-{0:yyyy.MM.dd}" when empty). connectionGlobalHeaders is "Name=Value" pairs separated by ';', sent
// with every request. bufferBaseFilename is accepted and ignored: unsent events wait in memory only.
using System.Globalization;
using System.Text;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Serilog
{
    public static class OpenSearchLoggerConfigurationExtensions
    {
        public static LoggerConfiguration OpenSearch(this LoggerSinkConfiguration sinkConfiguration, string nodeUris,
            string? connectionGlobalHeaders = null, string? indexFormat = null, string? bufferBaseFilename = null)
        {
            var sink = new Serilog.Sinks.OpenSearch.OpenSearchSink(nodeUris, connectionGlobalHeaders, indexFormat);
            return sinkConfiguration.Sink(sink, new BatchingOptions());
        }
    }
}

namespace Serilog.Sinks.OpenSearch
{
    public sealed class OpenSearchSink : IBatchedLogEventSink, IDisposable
    {
        private static readonly JsonValueFormatter ValueFormatter = new("$type");
        private readonly HttpClient _client;
        private readonly string _indexFormat;

        public OpenSearchSink(string nodeUris, string? connectionGlobalHeaders, string? indexFormat)
        {
            var node = nodeUris.Split(';', ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .FirstOrDefault() ?? throw new ArgumentException("No OpenSearch node given.", nameof(nodeUris));
            _client = new HttpClient { BaseAddress = new Uri(node.TrimEnd('/') + "/") };
            foreach (var header in (connectionGlobalHeaders ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = header.Split('=', 2, StringSplitOptions.TrimEntries);
                _client.DefaultRequestHeaders.TryAddWithoutValidation(parts[0], parts.Length > 1 ? parts[1] : "");
            }
            _indexFormat = string.IsNullOrWhiteSpace(indexFormat) ? "logs-{0:yyyy.MM.dd}" : indexFormat;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var body = new StringWriter(CultureInfo.InvariantCulture);
            foreach (var logEvent in batch)
            {
                var index = string.Format(CultureInfo.InvariantCulture, _indexFormat, logEvent.Timestamp).ToLowerInvariant();
                body.Write("{\"index\":{\"_index\":");
                JsonValueFormatter.WriteQuotedJsonString(index, body);
                body.Write("}}\n");
                WriteDocument(logEvent, body);
                body.Write('\n');
            }

            using var content = new StringContent(body.ToString(), Encoding.UTF8, "application/x-ndjson");
            using var response = await _client.PostAsync("_bulk", content);
            response.EnsureSuccessStatusCode();
        }

        public Task OnEmptyBatchAsync() => Task.CompletedTask;

        public void Dispose() => _client.Dispose();

        private static void WriteDocument(LogEvent logEvent, TextWriter output)
        {
            output.Write("{\"@timestamp\":\"");
            output.Write(logEvent.Timestamp.ToString("O", CultureInfo.InvariantCulture));
            output.Write("\",\"level\":\"");
            output.Write(logEvent.Level);
            output.Write("\",\"messageTemplate\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.MessageTemplate.Text, output);
            output.Write(",\"message\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.RenderMessage(CultureInfo.InvariantCulture), output);
            if (logEvent.Exception != null)
            {
                output.Write(",\"exception\":");
                JsonValueFormatter.WriteQuotedJsonString(logEvent.Exception.ToString(), output);
            }

            output.Write(",\"fields\":{");
            var delimiter = "";
            foreach (var property in logEvent.Properties)
            {
                output.Write(delimiter);
                delimiter = ",";
                JsonValueFormatter.WriteQuotedJsonString(property.Key, output);
                output.Write(':');
                ValueFormatter.Format(property.Value, output);
            }

            output.Write("}}");
        }
    }
}
