using Jalvorix.IxroNor.Shared.Contracts.Autofilling;
using Jalvorix.ObjectDiscovery.Core.V2.Attributes;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

[AutoDiscovery(Name = InexAutofillDataHandler.Name, AllowMultiple = false, DiscoveryGroup = ConstantsData.AutofillingDataHandlerGroupName)]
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
