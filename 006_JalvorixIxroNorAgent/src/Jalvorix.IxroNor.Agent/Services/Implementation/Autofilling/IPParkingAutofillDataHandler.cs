using Jalvorix.IxroNor.Shared.Contracts.Autofilling;
using Jalvorix.ObjectDiscovery.Core.V2.Attributes;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

[AutoDiscovery(Name = IPParkingAutofillDataHandler.Name, AllowMultiple = false, DiscoveryGroup = ConstantsData.AutofillingDataHandlerGroupName)]
public class IPParkingAutofillDataHandler : IAutofillDataHandler
{
    public const string Name = "IPParking";
    public string Type => Name;

    public Dictionary<string, dynamic> GetValues(dynamic data)
    {
        var values = new Dictionary<string, dynamic>();

        if (data is IPParkingMappingData)
        {
            ReflectionHelper.FillPlainSimplePropertyValues(values, data, $"{Type}.");
        }
        else
        {
            throw new Exception($"The mapping handler {nameof(IPParkingAutofillDataHandler)} require {nameof(IPParkingMappingData)} data but got {data.GetType().Name}.");
        }

        return values;
    }
}
