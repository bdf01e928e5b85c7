/*
 * Response with an optional list of location contacts.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class LocationContactsResponse : Response
{
    public List<LocationContact>? LocationContacts { get; set; }
}
