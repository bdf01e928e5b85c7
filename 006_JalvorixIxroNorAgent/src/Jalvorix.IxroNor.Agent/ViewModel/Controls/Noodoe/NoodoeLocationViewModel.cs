/*
 * Holds a Noodoe site for display and offers a command that copies a bound value to the clipboard
 * as text.
 */
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe
{
    public class NoodoeLocationViewModel : ViewModelBase
    {
        public Site Site { get; set; }

        public NoodoeLocationViewModel(Site site)
        {
            Site = site;
        }

        public ICommand CopyCommand => new ErrorHandlingDelegateCommand<object>(parameter =>
        {
            // A null parameter is ignored; any other value is copied through its ToString.
            if (parameter != null)
            {
                System.Windows.Clipboard.SetText(parameter.ToString());
            }
        });
    }
}
