/*
 * Adds an endpoint id, phone number, object id and queue reference to EndpointData.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class EndpointDataExtended : EndpointData, IExtendedEndpointData
{
    /// <summary>
    /// Serialized under the key EndpointID, with a capital ID.
    /// </summary>
    [JsonPropertyName("EndpointID")]
    public string EndpointId { get; set; }
    public string EndpointPhoneNumber { get; set; }
    public string ObjectId { get; set; }
    public string QueueRef { get; set; }
}
