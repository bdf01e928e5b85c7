/*
 * Gives a text block a command that copies its bound value, through ToString, to the clipboard;
 * null values are ignored.
 */
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe
{
    public class TextBlockWithContextControlViewModel
    {
        public ICommand CopyCommand => new ErrorHandlingDelegateCommand<object>(parameter =>
        {
            if (parameter != null)
            {
                Clipboard.SetText(parameter.ToString());
            }
        });
    }
}
