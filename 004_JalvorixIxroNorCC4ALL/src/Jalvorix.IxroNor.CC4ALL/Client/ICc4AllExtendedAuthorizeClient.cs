/*
 * Exchanges a token and a target for login data, asynchronously.
 */
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.CC4All.Client;

public interface ICc4AllExtendedAuthorizeClient
{
    public Task<ILoginData> AuthorizeAsync(string token, string target);
}
