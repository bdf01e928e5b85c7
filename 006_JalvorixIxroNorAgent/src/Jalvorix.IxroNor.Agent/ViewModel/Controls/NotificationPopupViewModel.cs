/*
 * Backs a notification popup with a bindable message and a close command that shuts down the whole
 * WPF application, not just the popup.
 */
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{

    public class NotificationPopupViewModel : ViewModelBase
    {
        private string _message = "";

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public ICommand CloseCmd => new ErrorHandlingDelegateCommand(() => System.Windows.Application.Current.Shutdown());
    }
}
