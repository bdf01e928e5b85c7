// Stand-in for the Serilog.Enrichers.GlobalLogContext package (not served here): properties pushed into the
// global context are added to every log event, from any thread, until the returned handle is disposed.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Context
{
    public static class GlobalLogContext
    {
        private static readonly List<(object Handle, string Name, object? Value)> Properties = new();

        public static IDisposable PushProperty(string name, object? value)
        {
            var handle = new Handle();
            lock (Properties)
            {
                Properties.Add((handle, name, value));
            }

            return handle;
        }

        internal static void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            lock (Properties)
            {
                foreach (var property in Properties)
                {
                    logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(property.Name, property.Value, true));
                }
            }
        }

        private sealed class Handle : IDisposable
        {
            public void Dispose()
            {
                lock (Properties)
                {
                    Properties.RemoveAll(p => ReferenceEquals(p.Handle, this));
                }
            }
        }
    }
}

namespace Serilog
{
    public static class GlobalLogContextLoggerConfigurationExtensions
    {
        public static LoggerConfiguration FromGlobalLogContext(this LoggerEnrichmentConfiguration enrich) =>
            enrich.With(new GlobalLogContextEnricher());

        private sealed class GlobalLogContextEnricher : ILogEventEnricher
        {
            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) =>
                Serilog.Context.GlobalLogContext.Enrich(logEvent, propertyFactory);
        }
    }
}
