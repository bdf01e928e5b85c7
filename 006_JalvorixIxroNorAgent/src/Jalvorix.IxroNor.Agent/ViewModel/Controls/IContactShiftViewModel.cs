/*
 * Exposes a contact's shift as a single settable string.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public interface IContactShiftViewModel
{
    public string Shift { get; set; }
}
