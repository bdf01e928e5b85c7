/*
 * Holds caller, call and session identifiers, which Newtonsoft.Json maps to keys such as
 * Caller_id.
 */
using Newtonsoft.Json;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.Services
{
    public class AnalyticsData
    {
        /// <summary>
        /// Renaming the property leaves the JSON key unchanged.
        /// </summary>
        [JsonProperty("Caller_id")]
        public string CallerId { get; set; }

        [JsonProperty("Call_id")]
        public string CallId { get; set; }

        [JsonProperty("Session_id")]
        public string SessionId { get; set; }
    }
}
