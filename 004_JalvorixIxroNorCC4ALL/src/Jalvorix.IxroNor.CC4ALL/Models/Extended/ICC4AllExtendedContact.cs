/*
 * Read-only shape of a contact that GetAllContactsAsync returns in lists: mostly string profile
 * fields, list-valued phones and addresses, and a ContactType.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public interface ICC4AllExtendedContact
{
    string Id { get; }
    string UserPrincipalName { get; }
    string DisplayName { get; }
    string GivenName { get; }
    string Surname { get; }
    string JobTitle { get; }
    string Mail { get; }
    string MobilePhone { get; }
    List<string> BusinessPhones { get; }
    string Department { get; }
    string UserType { get; }
    string OfficeLocation { get; }
    string PreferredLanguage { get; }
    string Country { get; }
    string City { get; }
    string State { get; }
    string PostalCode { get; }
    List<string> ProxyAddresses { get; }
    ContactType ContactType
    {
        get;
    }

    /// <summary>
    /// Getter only, so callers can read the list but cannot assign a new one.
    /// </summary>
    List<string> QueueIds { get; }
}
