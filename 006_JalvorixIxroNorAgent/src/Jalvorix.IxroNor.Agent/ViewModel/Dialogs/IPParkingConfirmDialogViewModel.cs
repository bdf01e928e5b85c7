/*
 * View model for a yes/no confirmation dialog that displays a single information message. Both
 * commands receive the dialog window as their parameter and set its DialogResult: true for
 * SaveCommand and false for CloseCommand. In WPF, setting DialogResult closes a window opened with
 * ShowDialog and returns that value to the caller.
 */
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.View.Dialogs;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class IPParkingConfirmDialogViewModel : ViewModelBase
    {
        #region Properties

        private string _informationMessage;
        public string InformationMessage
        {
            get { return _informationMessage; }
            set
            {
                _informationMessage = value;
                OnPropertyChanged("InformationMessage");
            }
        }

        #endregion

        #region Construct
        public IPParkingConfirmDialogViewModel(string informationMessage)
        {
            InformationMessage = informationMessage;
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on every read; the window passed as the command parameter must be
        /// the dialog itself.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<IPParkingConfirmDialog>((win) =>
                {
                    win.DialogResult = true;
                });
            }
        }

        /// <summary>
        /// Overrides the base class's CloseCommand, so cancelling ends the dialog with a false
        /// DialogResult.
        /// </summary>
        public override ICommand CloseCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<IPParkingConfirmDialog>((win) =>
                {
                    win.DialogResult = false;
                });
            }
        }


        #endregion Commands
    }
}
