/*
 * Request and response pairs for lots and lanes; the requests add nothing to CollectionRequest and
 * the responses add nothing to CollectionResponse.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetLotsRequest : CollectionRequest
{
}

public class GetLotsResponse : CollectionResponse<Lot>
{
}

public class GetLanesRequest : CollectionRequest
{
}

public class GetLanesResponse : CollectionResponse<Lane>
{
}
