/*
 * Response wrapping an optional customer configuration.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetCustomerConfigResponse : Response
{
    public CustomerConfig? Data { get; set; }
}
