/*
 * Produces the autofill dictionary for Inex mapping data under the type "Inex", the tag the
 * publisher attaches to Inex payloads. GetValues fills the dictionary through ReflectionHelper
 * with the prefix "Inex." and rejects any other data type by throwing.
 */
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

public class InexAutofillDataHandler : IAutofillDataHandler
{
    public const string Name = "Inex";
    public string Type => Name;

    public Dictionary<string, dynamic> GetValues(dynamic data)
    {
        var values = new Dictionary<string, dynamic>();

        if (data is InexMappingData)
        {
            ReflectionHelper.FillPlainSimplePropertyValues(values, data, $"{Type}.");
        }
        else
        {
            throw new Exception($"The mapping handler {nameof(InexAutofillDataHandler)} require {nameof(InexMappingData)} data but got {data.GetType().Name}.");
        }

        return values;
    }
}
