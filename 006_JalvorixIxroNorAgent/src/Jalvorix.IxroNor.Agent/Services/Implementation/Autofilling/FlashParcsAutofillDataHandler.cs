/*
 * Turns FlashParcs mapping data into a name-to-value dictionary for autofill. Its type is
 * "FlashParcs", the same string the publisher tags FlashParcs payloads with. GetValues hands
 * ReflectionHelper the prefix "FlashParcs." and throws when given any other data type.
 */
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

public class FlashParcsAutofillDataHandler : IAutofillDataHandler
{
    public const string Name = "FlashParcs";
    public string Type => Name;

    public Dictionary<string, dynamic> GetValues(dynamic data)
    {
        var values = new Dictionary<string, dynamic>();

        if (data is FlashParcsMappingData)
        {
            ReflectionHelper.FillPlainSimplePropertyValues(values, data, $"{Type}.");
        }
        else
        {
            throw new Exception($"The mapping handler {nameof(FlashParcsAutofillDataHandler)} require {nameof(FlashParcsMappingData)} data but got {data.GetType().Name}.");
        }

        return values;
    }
}
