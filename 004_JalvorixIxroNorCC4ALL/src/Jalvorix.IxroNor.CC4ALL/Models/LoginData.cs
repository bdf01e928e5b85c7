/*
 * Holds a login result as a plain object that implements ILoginData: login type and state, user
 * and company identity, role flags, language, and the JWT and SIP values. IsKpn, Jwt and Sip are
 * bound to the upper-case JSON keys IsKPN, JWT and SIP.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class LoginData : ILoginData
    {
        public LoginType LoginType { get; set; }
        public bool IsLoggedIn { get; set; }

        [LogAttribute]
        public string UserId { get; set; }
        public int CompanyId { get; set; }
        public string CompanyKey { get; set; }
        /// <summary>
        /// Null when no parent company is given, which is not the same as 0.
        /// </summary>
        public int? ParentCompanyId { get; set; }
        public string FullName { get; set; }

        [LogAttribute]
        public string Username { get; set; }
        public bool IsSuperAdmin { get; set; }
        public bool IsAdmin { get; set; }

        [JsonPropertyName("IsKPN")]
        public bool IsKpn { get; set; }
        public bool IsHighAvailable { get; set; }
        public bool IsCloud { get; set; }
        public bool IsSupervisor { get; set; }
        public string Language { get; set; }

        [JsonPropertyName("JWT")]
        [LogAttribute]
        public string Jwt { get; set; }

        [JsonPropertyName("SIP")]
        [LogAttribute]
        public string Sip { get; set; }
    }
}
