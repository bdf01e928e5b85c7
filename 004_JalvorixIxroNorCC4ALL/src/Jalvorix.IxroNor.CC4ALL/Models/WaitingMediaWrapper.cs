/*
 * Pairs a ShortCallSession with a change type read from the lower-case JSON key changeType.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models
{
    public class WaitingMediaWrapper
    {
        public ShortCallSession WaitingMedia { get; set; }

        [JsonPropertyName("changeType")]
        public string ChangeType { get; set; }
    }
}
