/*
 * Drives a modeless dialog for adding a comment to an incident and reports the outcome to the
 * caller as a Task<bool>. Open binds the dialog to this view model, shows it and returns a task. A
 * successful save completes that task with true, and OnClosing completes it with false.
 * SaveCommand checks the comment, then sends it to the incident client together with the existing
 * notes, the incident id and the importance flag. It finishes its work on the captured
 * synchronization context. Validation and save errors are reported through the base class's
 * IsError and ErrorMessage.
 */
using Prism.Events;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class AddIncidentCommentDialogViewModel : ViewModelBase
    {

        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly long _incidentId;
        private readonly IIncidentClient _client;
        private readonly IWpfNotificationsService _wpfNotifications;
        /// <summary>
        /// Created in Open and null until then, which is why each completion below goes through the
        /// null-conditional operator.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        private string _comment = "";
        private AddIncidentCommentDialog _dialog;
        #endregion Fields
        #region Properties
        public string OldNotes { get; set; }
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }
        private bool _isHighImportance;
        public bool IsHighImportance
        {
            get { return _isHighImportance; }
            set
            {
                _isHighImportance = value;
                OnPropertyChanged("IsHighImportance");
            }
        }
        private bool _isSaving;
        public bool IsSaving
        {
            get { return _isSaving; }
            set
            {
                _isSaving = value;
                OnPropertyChanged("IsSaving");
            }
        }

        #endregion
        #region Construct
        /// <summary>
        /// Constructor
        /// </summary>
        public AddIncidentCommentDialogViewModel(IEventAggregator eventAggregator,
            IIncidentClient client,
            IWpfNotificationsService wpfNotifications,
            string oldNotes,
            long incidentId)
        {
            _eventAggregator = eventAggregator;
            _client = client;
            _wpfNotifications = wpfNotifications;
            OldNotes = oldNotes;
            _incidentId = incidentId;
            IsHighImportance = false;
        }
        public void OnClosing()
        {
            _dialog = null;
            // TrySetResult is used rather than SetResult because a successful save may already
            // have completed the task with true; in that case this call does nothing and the
            // caller still gets true.
            _taskCompletionSource?.TrySetResult(false);
        }

        public Task<bool> Open(AddIncidentCommentDialog dialog)
        {
            _dialog = dialog;
            _dialog.DataContext = this;
            _dialog.Show();
            // Each Open replaces the completion source, so a caller awaiting an earlier Open is
            // not completed by later saves or closes.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        #endregion Construct
        #region Commands

        public ICommand SaveCommand
        {
            get
            {
                // A new command object is built on every read of the property. The window
                // parameter is not used; the dialog stored by Open is the one that gets closed.
                return new ErrorHandlingDelegateCommand<AddIncidentCommentDialog>((win) =>
                {
                    IsError = false;
                    // Empty or whitespace-only text, such as "   ", is rejected before the client
                    // is called, and the dialog stays open with the message.
                    if (string.IsNullOrWhiteSpace(Comment))
                    {
                        IsError = true;
                        ErrorMessage = "Comment value is required";
                        IsSaving = false;
                        return;
                    }

                    // The client yields a success flag and an error message. The continuation runs
                    // on the synchronization context captured when the command executes, so
                    // property notifications and Close happen on that thread.
                    _client.UpdateNotes(Comment, OldNotes, null, _incidentId, IsHighImportance)
                        .ContinueWith(res =>
                        {
                            var (resultOk, errorMessage) = res.Result;
                            IsSaving = false;
                            if (resultOk)
                            {
                                // The task is completed with true before the dialog is closed, so
                                // the result is already set before OnClosing's TrySetResult(false)
                                // can run.
                                _taskCompletionSource?.SetResult(resultOk);
                                _dialog?.Close();
                                return;
                            }

                            IsError = true;
                            // On failure the dialog stays open. The message falls back to a fixed
                            // text when the client returned none, and the same text is also shown
                            // as a notification.
                            ErrorMessage = errorMessage ?? "Failed to save comments.";
                            _wpfNotifications.Error(ErrorMessage);
                        }, TaskScheduler.FromCurrentSynchronizationContext());


                });
            }
        }
        #endregion Commands
    }
}
