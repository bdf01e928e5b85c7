/*
 * Signs in through the v2 account endpoint by posting a token and target, reusing the base
 * authorize client's request building, RestClient and logging, and overriding only this call.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RestSharp;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Extended.V2;
using Jalvorix.IxroNor.CC4All.Models.Settings;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation;

public class Cc4AllExtendedAuthorizeClientV2 : Cc4AllExtendedAuthorizeClient
{
    public Cc4AllExtendedAuthorizeClientV2(RestClient client, IOptions<Cc4AllSettings> settings, ILogger<ICc4AllExtendedAuthorizeClient> logger) : base(client, settings, logger)
    {
    }

    public override async Task<ILoginData> AuthorizeAsync(string token, string target)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var endpoint = "/v2/me/account/signIn";
            var request = await BuildRequest(endpoint, Method.Post, new { Token = token, Target = target });

            var response = await _client.ExecuteAsync<ExtendedLoginResponseV2>(request);

            LogUnsuccessfull(response, nameof(AuthorizeAsync));

            // The v2 body nests the login data one level deeper, so Data.Data is read; a failed
            // call or missing body returns null rather than throwing.
            var result = response.IsSuccessful ? response.Data?.Data : null;

            return result;
        }, nameof(AuthorizeAsync));
    }
}
