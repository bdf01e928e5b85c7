/*
 * Holds one phone's type, number and name, with a settable link back to its contact.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public interface IContactPhoneNumberViewModel
{
    public string Type { get; set; }
    public string Phone { get; set; }
    public string Name { get; set; }
    public IContactViewModel Contact { get; set; }
}
