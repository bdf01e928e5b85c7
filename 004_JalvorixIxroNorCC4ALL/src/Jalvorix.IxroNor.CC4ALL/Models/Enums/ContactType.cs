/*
 * Contact kinds valued 0 to 8, with Agent at 0 and AzureContact at 8.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum ContactType
{
    Agent,
    Contact,
    CommonAreaPhone,
    ApplicationQueue,
    ResponseGroup,
    NonCC4SkypeApplication,
    CC4SkypeQueue,
    ExchangeUMContact,
    AzureContact
}
