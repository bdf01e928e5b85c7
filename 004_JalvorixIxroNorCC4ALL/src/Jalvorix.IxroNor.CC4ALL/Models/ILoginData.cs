/*
 * Read-only user identity and token fields returned by sign-in.
 */
namespace Jalvorix.IxroNor.CC4All.Models;

public interface ILoginData
{
    string UserId { get; }
    string Jwt { get; }
    string Sip { get; }
    string FullName { get; }
    string Username { get; }
}
