/*
 * Autofill handler for Noodoe: it flattens a NoodoeMappingData object into a map keyed
 * "Noodoe.<Property>" or deeper dotted paths, and throws for any other data type.
 */
using System.Collections.Generic;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling
{
    public class NoodoeAutofillDataHandler : IAutofillDataHandler
    {
        public const string Name = "Noodoe";

        public string Type => Name;

        public Dictionary<string, object> GetValues(object data)
        {
            var valueMap = new Dictionary<string, object>();

            if (data is NoodoeMappingData)
            {
                ReflectionHelper.FillPlainSimplePropertyValues(valueMap, data, Type + ".");
            }
            else
            {
                // Null data fails the type test, so data.GetType() throws NullReferenceException
                // instead of this message.
                throw new Exception($"The mapping handler {nameof(NoodoeAutofillDataHandler)} require {nameof(NoodoeMappingData)} data but got {data.GetType().Name}.");
            }

            return valueMap;
        }
    }
}
