/*
 * Converts IPParking mapping data into an autofill dictionary under the type "IPParking", matching
 * the publisher's tag. GetValues passes the prefix "IPParking." to ReflectionHelper and throws an
 * exception naming the received type when the data is not IPParkingMappingData.
 */
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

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
