/*
 * Posts a batch of Amplitude events as one JSON request through a named HttpClient from the
 * factory.
 */
using System.Text;
using Newtonsoft.Json;
using Jalvorix.IxroNor.Agent.Settings;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Analytics
{
    internal class AmplitudeHttpClient
    {
        public static readonly string ClientName = "Amplitude";

        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Null properties are left out of the JSON, so unset event fields such as ip are not sent.
        /// </summary>
        private readonly JsonSerializerSettings _settings = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        public AmplitudeHttpClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task PostEvents(string apiKey, IEnumerable<AmplitudeEvent> events)
        {
            // The body is an object with api_key and an events array.
            using var jsonContent = new StringContent(
                JsonConvert.SerializeObject(new
                {
                    api_key = apiKey,
                    events,
                }, _settings),
                Encoding.UTF8,
                "application/json");

            var client = _httpClientFactory.CreateClient(ClientName);
            using var response = await client.PostAsync("batch", jsonContent);
            // A non-success status throws HttpRequestException, which the tracker's loop catches
            // and logs.
            response.EnsureSuccessStatusCode();
        }
    }
}
