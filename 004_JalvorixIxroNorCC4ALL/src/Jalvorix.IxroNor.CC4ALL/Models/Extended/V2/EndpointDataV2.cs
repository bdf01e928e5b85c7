using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public class EndpointDataV2 : IExtendedEndpointData
    {
        [JsonPropertyName("endpointId")]
        public string EndpointId { get; set; }

        [JsonPropertyName("endpointPhoneNumber")]
        public string EndpointPhoneNumber { get; set; }

        [JsonPropertyName("objectId")]
        public string ObjectId { get; set; }

        [JsonPropertyName("queueRef")]
        public string QueueRef { get; set; }

        [JsonPropertyName("displayValue")]
        public string DisplayValue { get; set; }

        [JsonPropertyName("endpointSipUri")]
        public string EndpointSipUri { get; set; }
    }
}
