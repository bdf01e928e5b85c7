/*
 * Represents a caller with no matching contact. The phone number is shown as Name, and Phones and
 * Shifts start empty, so IsShiftsExists stays false until shifts are added.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using System.Collections.Generic;
using Jalvorix.IxroNor.CC4All.Models;

#nullable enable

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class UnknownContactViewModel : IContactViewModel
    {
        
        public string? Name { get; set; }
        public long OrderNumber { get; set; }
        public bool IsShiftsExists => Shifts is not null && Shifts.Count > 0;

        public List<IContactPhoneNumberViewModel> Phones { get; set; } = new();
        public List<IContactShiftViewModel> Shifts { get; set; } = new();

        public UnknownContactViewModel(string phone)
        {
            Name = phone;            
        }

    }
}
