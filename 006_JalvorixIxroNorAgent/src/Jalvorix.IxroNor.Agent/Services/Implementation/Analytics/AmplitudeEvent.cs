/*
 * Wire shape of one Amplitude event; each JsonProperty gives the snake_case key Newtonsoft writes.
 */
using Newtonsoft.Json;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Analytics
{
    internal class AmplitudeEvent
    {
        [JsonProperty("user_id")]
        public string? UserId { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("event_type")]
        public string EventType { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch, set here only by the constructor.
        /// </summary>
        [JsonProperty("time")]
        public long? Time { get; set; }

        [JsonProperty("user_properties")]
        public object? UserProperties { get; set; }

        [JsonProperty("event_properties")]
        public object? EventProperties { get; set; }

        [JsonProperty("app_version")]
        public string? AppVersion { get; set; }

        [JsonProperty("platform")]
        public string? Platform { get; set; }

        [JsonProperty("os_name")]
        public string? OsName { get; set; }

        [JsonProperty("os_version")]
        public string? OsVersion { get; set; }

        [JsonProperty("ip")]
        public string? IP { get; set; }

        [JsonProperty("language")]
        public string? Language { get; set; }

        [JsonProperty("event_id")]
        public int? EventId { get; set; }

        [JsonProperty("session_id")]
        public long? SessionId { get; set; }

        /// <summary>
        /// time is optional; when present it becomes Unix milliseconds, e.g. one second past the
        /// epoch gives 1000, and the tracker passes a UTC DateTime that converts with zero offset.
        /// Left null, Time is omitted because the client's serializer ignores nulls.
        /// </summary>
        public AmplitudeEvent(string? userId, string deviceId, string eventType, DateTimeOffset? time = null)
        {
            UserId = userId;
            DeviceId = deviceId;
            EventType = eventType;
            if (time.HasValue)
            {
                Time = time.Value.ToUnixTimeMilliseconds();
            }
        }
    }
}
