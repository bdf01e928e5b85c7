/*
 * Collection response of ticker notifications.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetNotificationsResponse : CollectionResponse<TickerNotification>
{
}
