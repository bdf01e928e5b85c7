/*
 * Wraps a single shift string for display as a contact shift.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class LocationContactShiftViewModel : IContactShiftViewModel
    {
        public string Shift { get; set; }
    }
}
