/*
 * A Serilog enricher that strips properties from destructured objects according to the event's
 * level. At construction it scans the loaded assemblies for classes marked LogFilterEnabled and
 * indexes them by simple name. Enrich then matches each structured property's type tag against
 * that index and rebuilds the structure through FilterPropertiesByLogLevel, which recurses into
 * nested structures. Structures with no tag or an unknown tag keep all their properties.
 */
using Serilog.Core;
using Serilog.Events;
using System.Collections;
using System.Collections.Generic;
using Jalvorix.IxroNor.Common.Logging;
using System;
using System.Reflection;

namespace Jalvorix.IxroNor.Common.Logging
{
    public class LogLevelPropertyFilter : ILogEventEnricher
    {
        /// <summary>
        /// Maps a simple type name, as Serilog uses in type tags, to the marked type; two marked
        /// types that share a name make the Add in GetTypesWith throw.
        /// </summary>
        private readonly Dictionary<string, Type> _types;

        public LogLevelPropertyFilter()
        {
            // Only assemblies already loaded when the filter is built are searched.
            _types = GetTypesWith<LogFilterEnabledAttribute>(inherit: true);
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            foreach (var property in logEvent.Properties)
            {
                if (property.Value is StructureValue value)
                {
                    var filteredProperties = FilterPropertiesByLogLevel(
                        value.Properties,
                        logEvent.Level,
                        type: String.IsNullOrEmpty(value.TypeTag) || !_types.ContainsKey(value.TypeTag) ? null : _types[value.TypeTag]);

                    logEvent.AddOrUpdateProperty(new LogEventProperty(property.Key, new StructureValue(filteredProperties, value.TypeTag)));
                }
            }
        }

        private IEnumerable<LogEventProperty> FilterPropertiesByLogLevel(
            IEnumerable<LogEventProperty> properties,
            LogEventLevel currentLogLevel,
            Type type)
        {
            foreach (var property in properties)
            {
                if (property.Value is StructureValue value)
                {
                    var filteredProperties = FilterPropertiesByLogLevel(
                        value.Properties,
                        currentLogLevel,
                        type: string.IsNullOrEmpty(value.TypeTag) || !_types.ContainsKey(value.TypeTag) ? null : _types[value.TypeTag]);

                    yield return new LogEventProperty(property.Name, new StructureValue(filteredProperties));

                    continue;
                }

                if (type == null)
                {
                    yield return property;
                    continue;
                }

                PropertyInfo propertyInfo;

                try
                {
                    propertyInfo = type.GetProperty(property.Name);
                }
                catch (AmbiguousMatchException)
                {
                    // A name that matches more than one property, such as one hidden with new in a
                    // subclass, resolves to the public instance property declared on the type
                    // itself.
                    propertyInfo = type.GetProperty(property.Name, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
                }

                var logAttribute = propertyInfo?.GetCustomAttribute<LogAttribute>();

                // Keeps a property only if it has LogAttribute and the event level is at most its
                // Level: with Information, a Debug or Information event keeps the property and a
                // Warning event drops it. Unmarked properties of a known type are always dropped.
                if (logAttribute == null || currentLogLevel > logAttribute.Level)
                {
                    continue;
                }

                yield return property;
            }
        }

        private static Dictionary<string, Type> GetTypesWith<TAttribute>(bool inherit) where TAttribute : Attribute
        {
            var output = new Dictionary<string, Type>();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type?[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Types whose base cannot be loaded (WPF types where WPF is absent) are skipped; the rest are read.
                    types = e.Types;
                }

                foreach (var type in types)
                {
                    if (type != null && type.IsDefined(typeof(TAttribute), inherit))
                    {
                        output.Add(type.Name, type);
                    }
                }
            }

            return output;
        }
    }
}
