/*
 * View model for a dialog that edits one date and time, starting from the local time when the view
 * model is created. The commands take the dialog window as their parameter and set its
 * DialogResult: true on save and false on close. Setting DialogResult ends a ShowDialog call with
 * that value.
 */
using System;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.View.Dialogs;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class IPParkingSetLostTicketDialogViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// DateTime.Now is read once per instance, so a dialog left open keeps the time it was
        /// created at; the clock does not keep moving.
        /// </summary>
        private DateTime _startDateTime = DateTime.Now;
        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            set
            {
                _startDateTime = value;
                OnPropertyChanged("StartDateTime");
            }
        }

        #endregion

        #region Construct
        public IPParkingSetLostTicketDialogViewModel()
        {
        }
        #endregion

        #region Commands
        public ICommand SaveCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<IPParkingSetLostTicketDialog>((win) =>
                {
                    win.DialogResult = true;
                });
            }
        }

        public override ICommand CloseCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<IPParkingSetLostTicketDialog>((win) =>
                {
                    win.DialogResult = false;
                });
            }
        }


        #endregion Commands
    }
}
