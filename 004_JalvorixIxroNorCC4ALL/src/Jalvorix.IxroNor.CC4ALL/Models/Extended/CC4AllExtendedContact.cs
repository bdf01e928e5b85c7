/*
 * Holds one directory contact as settable properties and implements ICC4AllExtendedContact, so it
 * can fill contact page lists. ContactType classifies the entry, and QueueIds lists the queues it
 * is tied to.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class CC4AllExtendedContact: ICC4AllExtendedContact
{
	public string Id { get; set; }
	public string UserPrincipalName { get; set; }
	public string DisplayName { get; set; }
	public string GivenName { get; set; }
	public string Surname { get; set; }
	public string JobTitle { get; set; }
	public string Mail { get; set; }
	public string MobilePhone { get; set; }
	/// <summary>
	/// Both phone and address lists stay null unless a caller or serializer assigns them.
	/// </summary>
	public List<string> BusinessPhones { get; set; }
	public string Department { get; set; }
	public string UserType { get; set; }
	public string OfficeLocation { get; set; }
	public string PreferredLanguage { get; set; }
	public string Country { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string PostalCode { get; set; }
	public List<string> ProxyAddresses { get; set; }
	public ContactType ContactType { get; set; }
	public List<string> QueueIds { get; set; }
}
