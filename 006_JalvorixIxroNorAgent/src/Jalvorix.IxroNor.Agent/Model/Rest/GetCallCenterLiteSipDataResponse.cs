/*
 * Response with a realm, user name and password for SIP registration.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetCallCenterLiteSipDataResponse : Response
{
	public string? Realm { get; set; }
	public string? UserName { get; set; }
	public string? Password { get; set; }
}
