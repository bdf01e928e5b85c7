/*
 * Minimal call session: start date, a session id read from the JSON key SessionID, and a
 * conference status action.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;

namespace Jalvorix.IxroNor.CC4All.Models
{
    public class ShortCallSession
    {
        public DateTime StartDate { get; set; }

        [JsonPropertyName("SessionID")]
        public string SessionId { get; set; }
        public ConferenceStatusAction ConferenceStatusAction { get; set; }
    }
}
