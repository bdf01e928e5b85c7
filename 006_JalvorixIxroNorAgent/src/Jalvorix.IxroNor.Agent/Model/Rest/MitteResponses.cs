/*
 * Two collection responses with no members beyond the shared envelope.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetMittePlannedUsesResponse : CollectionResponse<MittePlannedUse>
{
}

public class GetMitteSessionsResponse : CollectionResponse<MitteSession>
{
}
