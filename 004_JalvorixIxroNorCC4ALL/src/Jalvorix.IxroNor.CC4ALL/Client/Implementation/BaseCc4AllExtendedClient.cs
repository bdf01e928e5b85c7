/*
 * Builds authenticated RestSharp requests against the configured call-center API and wraps calls
 * in entry, exit and error logging for derived clients. A derived client calls BuildRequest to get
 * a request with JSON headers, query parameters, an optional body and a fresh bearer token. It
 * executes that request on the shared RestClient and reports a failed response through
 * LogUnsuccessfull. When the work runs inside DoWithLoggingAsync, the caller's member name tags
 * each log line.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Jalvorix.IxroNor.CC4All.Models.Settings;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation
{
    public abstract class BaseCc4AllExtendedClient
    {
        protected readonly RestClient _client;
        protected readonly ILogger _logger;
        protected readonly Uri _baseUri;
        protected readonly ICc4AllExtendedTokenProvider _tokenProvider;

        protected BaseCc4AllExtendedClient(RestClient client, IOptions<Cc4AllSettings> settings, ILogger logger, ICc4AllExtendedTokenProvider tokenProvider)
        {
            _client = client;
            _logger = logger;
            // new Uri throws if CallCenterApiUrl is null or not an absolute URI, so a missing or
            // malformed setting fails at construction.
            _baseUri = new Uri(settings.Value.CallCenterApiUrl);
            _tokenProvider = tokenProvider;
        }

        protected async Task<RestRequest> BuildRequest(string resource,
            Method method = Method.Get,
            object parameters = null,
            Dictionary<string, string> queryParameters = null,
            string version = "v1",
            string contentType = null)
        {
            Uri uri;
            if (string.IsNullOrEmpty(version))
            {
                uri = new Uri(new Uri(_baseUri.ToString()), resource.TrimStart('/') ?? "");
            }
            else
            {
                uri = new Uri(new Uri(_baseUri.ToString().TrimEnd('/') + $"/{version}/"), resource.TrimStart('/') ?? "");
            }

            var request = new RestRequest(uri, method);
            request.AddHeader("Content-Type", "application/json");

            if (queryParameters != null && queryParameters.Any())
            {
                foreach (var q in queryParameters)
                {
                    request.AddQueryParameter(q.Key, q.Value);
                }
            }

            // Non-string bodies are serialized to JSON. A string is instead wrapped in double
            // quotes and sent as a JSON string literal, through AddStringBody when a content type
            // is given.
            if (parameters != null && !(parameters is string))
            {
                request.AddJsonBody(parameters);
            }

            if (parameters != null && parameters is string)
            {
                if (string.IsNullOrEmpty(contentType))
                {
                    request.AddJsonBody($"\"{parameters}\"");
                }
                else
                {
                    request.AddStringBody($"\"{parameters}\"", contentType);
                }
            }

            // The token is requested from the provider on every call, after the rest of the
            // request is built.
            request.AddHeader("Authorization", "Bearer " + await _tokenProvider.GetTokenAsync());
            return request;
        }

        protected async Task DoWithLoggingAsync(Func<Task> action, [CallerMemberName] string callerMethod = "")
        {
            // Entry and exit are logged at debug level, with exit in finally so it also appears on
            // failure. Exceptions are logged with the caller's name and rethrown unchanged.
            try
            {
                _logger.LogDebug(callerMethod + " >>>");
                await action();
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
