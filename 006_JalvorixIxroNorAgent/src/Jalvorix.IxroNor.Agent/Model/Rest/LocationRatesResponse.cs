/*
 * Response with an optional list of location rates.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class LocationRatesResponse : Response
{
    public List<LocationRate>? LocationRates { get; set; }
}
