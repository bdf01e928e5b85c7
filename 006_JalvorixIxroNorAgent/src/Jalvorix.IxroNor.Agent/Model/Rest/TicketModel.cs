/*
 * Collection response of ticket statuses.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetTicketStatusesResponse : CollectionResponse<TicketStatus>
{
}
