/*
 * Describes one contact: SIP address, presence, display and personal names, phone and email
 * details, a JSON ID, a contact type and queue memberships. Optional directory attributes are
 * nullable.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class Cc4AllContact
    {
        [LogAttribute]
        public string SipAddress { get; set; }

        [LogAttribute]
        public Presence Presence { get; set; }

        /// <summary>
        /// Nullable, unlike Presence, so readers must handle a missing value.
        /// </summary>
        [LogAttribute]
        public PresenceDto? PresenceDto { get; set; }

        [LogAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Typed as object, so System.Text.Json fills it with a JsonElement instead of a concrete
        /// type.
        /// </summary>
        public object Reason { get; set; }
        public string Status { get; set; }
        public int ReasonId { get; set; }

        [LogAttribute]
        public string Name { get; set; }
        public string Surname { get; set; }
        public string MobilePhone { get; set; }
        public string LocalPhone { get; set; }

        [LogAttribute]
        public string Email { get; set; }
        public Cc4AllContactFields Fields { get; set; }

        /// <summary>
        /// Bound to the JSON key ID.
        /// </summary>
        [JsonPropertyName("ID")]
        public int Id { get; set; }

        [LogAttribute]
        public ContactType ContactType { get; set; }
        public List<int> QueueRefList { get; set; }
        public List<string>? QueueNameList { get; set; }
        public bool IsInAChat { get; set; }

        public string? Department { get; set; }
        public string? AzureUserType { get; set; }
        public string? OfficeLocation { get; set; }
        public string? JobTitle { get; set; }
        public string? Country { get; set; }
        public string? City { get; set; }
        public string? PostalCode { get; set; }
        public string? State { get; set; }
        public string? BusinessPhones { get; set; }
        public List<string>? ProxyAddresses { get; set; }
        public string? ExternalId { get; set; }

        /// <summary>
        /// Plain int, so it is 0 when the key is absent.
        /// </summary>
        public int ContactSourceType { get; set; }
    }
}
