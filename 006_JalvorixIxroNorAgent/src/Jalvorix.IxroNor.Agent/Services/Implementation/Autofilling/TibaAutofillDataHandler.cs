/*
 * Autofill handler for Tiba: a TibaMappingData object is flattened into a map keyed
 * "Tiba.<Property>" or deeper dotted paths, and any other data type throws.
 */
using System.Collections.Generic;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling
{
    public class TibaAutofillDataHandler : IAutofillDataHandler
    {
        public const string Name = "Tiba";

        public string Type => Name;

        public Dictionary<string, object> GetValues(object data)
        {
            var valueMap = new Dictionary<string, object>();

            if (data is TibaMappingData)
            {
                ReflectionHelper.FillPlainSimplePropertyValues(valueMap, data, Type + ".");
            }
            else
            {
                // Null data fails the type test, so data.GetType() throws NullReferenceException
                // instead of this message.
                throw new Exception($"The mapping handler {nameof(TibaAutofillDataHandler)} require {nameof(TibaMappingData)} data but got {data.GetType().Name}.");
            }

            return valueMap;
        }
    }
}
