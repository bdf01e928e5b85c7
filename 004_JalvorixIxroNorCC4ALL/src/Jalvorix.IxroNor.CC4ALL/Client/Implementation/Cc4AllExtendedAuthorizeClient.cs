/*
 * Signs an agent in by posting a token and target to the call-center API's sign-in endpoint, and
 * returns the login data or null when the call fails. It keeps its own copies of the
 * request-building and logging helpers found in BaseCc4AllExtendedClient. Its requests, however,
 * get no version segment and no Authorization header.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation
{
    public class Cc4AllExtendedAuthorizeClient : ICc4AllExtendedAuthorizeClient
    {
        protected readonly RestClient _client;
        protected readonly ILogger<ICc4AllExtendedAuthorizeClient> _logger;
        private readonly Uri _baseUri;

        public Cc4AllExtendedAuthorizeClient(RestClient client, IOptions<Cc4AllSettings> settings, ILogger<ICc4AllExtendedAuthorizeClient> logger)
        {
            _client = client;
            _logger = logger;
            _baseUri = new Uri(settings.Value.CallCenterApiUrl);
        }

        public virtual async Task<ILoginData> AuthorizeAsync(string token, string target)
        {
            return await DoWithLoggingAsync(async () =>
            {
                var request = await BuildRequest(
                    "/v1/user/sign-in-azure-ad",
                    Method.Post,
                    new { token, target });

                // An unsuccessful response is logged and yields null, as does a successful one
                // whose Data or inner Data is missing. Exceptions thrown here are logged and
                // rethrown by DoWithLoggingAsync.
                var response = await _client.ExecuteAsync<ExtendedLoginResponse>(request);
                LogUnsuccessfull(response);
                return response.IsSuccessful ? response.Data?.Data : null;
            });
        }

        protected async Task<RestRequest> BuildRequest(string resource,
            Method method = Method.Get,
            object body = null,
            Dictionary<string, string> queryParams = null)
        {
            var request = new RestRequest(new Uri(new Uri(_baseUri.ToString().TrimEnd('/') + "/"), resource.TrimStart('/') ?? ""), method);
            request.AddHeader("Content-Type", "application/json");

            if (queryParams != null && queryParams.Any())
            {
                foreach (var q in queryParams)
                {
                    request.AddQueryParameter(q.Key, q.Value);
                }
            }

            if (body != null && !(body is string))
            {
                request.AddJsonBody(body);
            }

            // A string body is wrapped in quotes and sent as a JSON string literal. Unlike the
            // base class, there is no content-type override.
            if (body is string)
            {
                request.AddJsonBody($"\"{body}\"");
            }

            return request;
        }

        protected async Task<T> DoWithLoggingAsync<T>(Func<Task<T>> func, [CallerMemberName] string callerMethod = "")
        {
            try
            {
                _logger.LogDebug(callerMethod + " >>>");

                return await func();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, callerMethod + " failed.");
                throw;
            }
            finally
            {
                _logger.LogDebug(callerMethod + " <<<");
            }
        }

        protected void LogUnsuccessfull(RestResponse response, [CallerMemberName] string callerMethod = "")
        {
            if (response != null && !response.IsSuccessful)
            {
                _logger.LogError($"{callerMethod} is failed. StatusCode = {response.StatusCode}, StatusDescription = {response.StatusDescription}, ErrorMessage = {response.ErrorMessage}, Content = {response.Content}.");
            }
        }
    }
}
