/*
 * Collection response of event records.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetInexEventsResponse : CollectionResponse<InexEvent>
{
}
