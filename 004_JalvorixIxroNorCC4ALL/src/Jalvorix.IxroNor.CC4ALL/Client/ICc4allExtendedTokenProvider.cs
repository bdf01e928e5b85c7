/*
 * Authenticates with an id token and a deployment key, exposes the resulting login data, and
 * supplies access tokens; SignalRClientV2 asks it for one whenever the hub connection needs a
 * token.
 */
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.CC4All.Client;

/// <summary>
///     Token provider.
/// </summary>
public interface ICc4AllExtendedTokenProvider
{
    Task<ILoginData?> AuthenticateAsync(string idToken, string deploymentKey);

    Task<string?> GetTokenAsync();

    ILoginData? LoginData { get; }
}
