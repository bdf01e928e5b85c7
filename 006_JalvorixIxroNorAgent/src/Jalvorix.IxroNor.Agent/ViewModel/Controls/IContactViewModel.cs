/*
 * Describes a contact with a name, an ordering number, and lists of phones and shifts, plus a
 * read-only IsShiftsExists flag.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public interface IContactViewModel
{
    public string Name { get; set; }
    public long OrderNumber { get; set; }
    public List<IContactPhoneNumberViewModel> Phones { get; set; }
    public List<IContactShiftViewModel> Shifts { get; set; }
    public bool IsShiftsExists { get; }
}
