/*
 * Flattens an object graph into a dictionary: value-type and string properties become entries
 * keyed by their dotted path, and other properties are walked recursively.
 */
using System.Collections.Generic;
using System.Reflection;
using Jalvorix.IxroNor.Common;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling
{
    internal static class ReflectionHelper
    {
        internal static void FillPlainSimplePropertyValues(Dictionary<string, object?> resultSource, object? dataSource, string? prefix = null)
        {
            // A null nested object adds no keys at all.
            if (dataSource == null)
            {
                return;
            }

            var properties = dataSource.GetType().GetProperties();

            foreach (PropertyInfo propertyInfo in properties)
            {
                // Nullable value types count as value types, so an int? becomes a leaf, null or
                // not.
                if (propertyInfo.PropertyType.IsValueType || propertyInfo.PropertyType.FullName.Equals(typeof(string).FullName))
                {
                    // Add throws on a key already in the dictionary.
                    resultSource.Add(prefix + propertyInfo.Name, propertyInfo.GetValue(dataSource));
                }
                else
                {
                    // Example: prefix "Tiba." and property Ticket with Number give key
                    // "Tiba.Ticket.Number".
                    FillPlainSimplePropertyValues(resultSource, propertyInfo.GetValue(dataSource), prefix + propertyInfo.Name + ".");
                }
            }
        }
    }
}
