/*
 * Describes one endpoint, with its id read from the JSON key EndpointID, its SIP and line URIs,
 * display and queue names, and a queue reference.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class EndpointData
    {
        [JsonPropertyName("EndpointID")]
        [LogAttribute]
        public int EndpointId { get; set; }

        [LogAttribute]
        public string EndpointSipUri { get; set; }

        [LogAttribute]
        public string EndpointLineUri { get; set; }

        [LogAttribute]
        public string EndpointDisplayName { get; set; }

        [LogAttribute]
        public string EndpointQueueName { get; set; }
        /// <summary>
        /// False when the payload leaves it out.
        /// </summary>
        public bool IsDefault { get; set; }
        public string EndpointApplicationName { get; set; }
        public int QueueRef { get; set; }
        public string DisplayValue { get; set; }
    }
}
