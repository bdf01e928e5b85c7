/*
 * Authentication result built on the shared response envelope; SessionId starts as an empty string
 * rather than null, and Email is optional.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class AuthenticationResponse : Response
{
    public string SessionId { get; set; } = string.Empty;
    public long GrmUserId { get; set; }
    public bool IsGrmActive { get; set; }
    public string? Email { get; set; }
}
