/*
 * Collection response of credentials.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetParkonectCredentialsResponse : CollectionResponse<ParkonectCredential>
{

}
