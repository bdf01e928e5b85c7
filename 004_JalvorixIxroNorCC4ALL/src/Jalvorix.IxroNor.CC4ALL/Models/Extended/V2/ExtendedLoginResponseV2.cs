/*
 * Binds a login reply from JSON by explicit camelCase names: a typed data payload, an integer
 * result code, and the validation failures, exception text and message key kept as plain strings.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    [LogFilterEnabled]
    public class ExtendedLoginResponseV2
    {
        [JsonPropertyName("data")]
        public ExtendedLoginDataV2 Data { get; set; }

        [JsonPropertyName("result")]
        public int Result { get; set; }

        [JsonPropertyName("validationFailures")]
        public string ValidationFailures { get; set; }

        [JsonPropertyName("exception")]
        public string Exception { get; set; }

        [JsonPropertyName("multiLanguageExceptionKey")]
        public string MultiLanguageExceptionKey { get; set; }
    }
}
