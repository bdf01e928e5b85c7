/*
 * Collection response of transactions.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetParkchirpTransactionsResponse : CollectionResponse<ParkchirpTransaction>
{
}
