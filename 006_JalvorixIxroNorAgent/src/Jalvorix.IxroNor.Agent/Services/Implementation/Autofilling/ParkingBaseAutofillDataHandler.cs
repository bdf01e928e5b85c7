/*
 * Autofill handler for ParkingBase: a ParkingBaseMappingData object is flattened into a map whose
 * keys start with "ParkingBase.", and any other data type throws.
 */
using System.Collections.Generic;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling
{
    public class ParkingBaseAutofillDataHandler : IAutofillDataHandler
    {
        public const string Name = "ParkingBase";

        public string Type => Name;

        public Dictionary<string, object> GetValues(object data)
        {
            var valueMap = new Dictionary<string, object>();

            if (data is ParkingBaseMappingData)
            {
                ReflectionHelper.FillPlainSimplePropertyValues(valueMap, data, Type + ".");
            }
            else
            {
                // Null data fails the type test, so data.GetType() throws NullReferenceException
                // before this message is built.
                throw new Exception($"The mapping handler {nameof(ParkingBaseAutofillDataHandler)} require {nameof(ParkingBaseMappingData)} data but got {data.GetType().Name}.");
            }

            return valueMap;
        }
    }
}
