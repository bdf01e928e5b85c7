using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    [LogFilterEnabled]
    public class ExtendedLoginDataV2 : ILoginData
    {
        [JsonPropertyName("userId")]
        [LogAttribute]
        public string UserId { get; set; }

        [JsonPropertyName("jwt")]
        public string Jwt { get; set; }

        [JsonPropertyName("sip")]
        [LogAttribute]
        public string Sip { get; set; }

        [JsonPropertyName("fullName")]
        public string FullName { get; set; }

        [JsonPropertyName("username")]
        [LogAttribute]
        public string Username { get; set; }
    }
}
