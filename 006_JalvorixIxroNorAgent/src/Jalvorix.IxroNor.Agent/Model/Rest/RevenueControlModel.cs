/*
 * Collection response of revenue controls.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetRevenueControlsResponse : CollectionResponse<RevenueControl>
{
}
