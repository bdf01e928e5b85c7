/*
 * Holds one phone entry of a Teams contact: its type, number, display name and a reference back to
 * the contact view model that owns it.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
#nullable enable

namespace Jalvorix.IxroNor.Agent.ViewModel
{

    public class TeamContactPhoneNumberViewModel : IContactPhoneNumberViewModel
    {
        public string? Type { get; set; }
        public string? Phone { get; set; }
        public string? Name { get; set; }
        public IContactViewModel Contact { get; set; }
        public TeamContactPhoneNumberViewModel()
        {


        }
    }
}
