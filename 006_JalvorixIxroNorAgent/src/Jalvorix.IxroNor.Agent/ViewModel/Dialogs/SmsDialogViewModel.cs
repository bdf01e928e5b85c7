/*
 * Sends an SMS for a call center. Load sets the call center id, the user types a number and a
 * message that are checked through IDataErrorInfo, and SendSmsCommand calls the SMS client and
 * reports the outcome through notifications. Validation stays off until either field is first set,
 * and HasErrors treats that off state as an error, so nothing is sent until the user has typed and
 * both fields pass. Close resets the text, the id and all flags and raises change notifications so
 * bound error displays clear. Load has to run again before the next send, because close sets the
 * id to zero.
 */
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.Model.Events;
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class SmsDialogViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly ISmsClient _smsClient;
        private readonly IWpfNotificationsService _wpfNotifications;
        private readonly IEventAggregator _eventAggregator;

        private string _message = string.Empty;
        private string _phoneNumber = string.Empty;
        private bool _isLoading;

        /// <summary>
        /// Gates the indexer, so a freshly opened dialog shows no errors on its empty fields.
        /// </summary>
        private bool IsValidationEnabled { get; set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                // Any edit of either field turns validation on for both.
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(Message));
                // HasErrors depends on both fields, so it is raised on each change.
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(PhoneNumber));
                OnPropertyChanged(nameof(HasErrors));
            }
        }
        public long CurrentCallCenterId { get; private set; }

        public void Load(long callCenterId)
        {
            CurrentCallCenterId = callCenterId;
        }

        public SmsDialogViewModel(ISmsClient smsClient, IWpfNotificationsService wpfNotifications, IEventAggregator eventAggregator)
        {
            _smsClient = smsClient;
            _wpfNotifications = wpfNotifications;
            _eventAggregator = eventAggregator;
        }

        public ICommand SendSmsCommand => new ErrorHandlingDelegateCommand<SmsDialog>(async (d) =>
        {
            if (HasErrors)
            {
                return;
            }

            // An id of zero or less means Load has not run since the instance was created or last
            // closed.
            if (CurrentCallCenterId <= 0)
            {
                IsError = true;
                _wpfNotifications.Error("Internal error: Call Center context is missing.");
                return;
            }

            IsLoading = true;
            // The send event is published before the client call, whatever its result. A number
            // without a leading "+" is then sent with "+1" in front and its formatting kept, so
            // "123-456-7890" goes out as "+1123-456-7890".
            _eventAggregator.GetEvent<SmsSendEvent>().Publish();

            // Invoke the client with the current call center context.
            var smsSuccessfullyQueued = await _smsClient.SendSmsAsync(PhoneNumber.StartsWith("+") ? PhoneNumber : "+1" + PhoneNumber, Message, CurrentCallCenterId).ConfigureAwait(false);

            // ConfigureAwait(false) lets the remaining lines run off the UI thread, so the close
            // further down is marshalled back through the dispatcher.
            IsLoading = false;

            if (!smsSuccessfullyQueued)
            {
                IsError = true;
                _wpfNotifications.Error("Failed to send SMS. The issue may be temporary. Please wait a moment and try again.");
                return;
            }

            _wpfNotifications.Success("The SMS was sent successfully.");

            await Application.Current.Dispatcher.InvokeAsync(() => CloseCommand.Execute(d));
        });

        public override ICommand CloseCommand => new ErrorHandlingDelegateCommand<SmsDialog>((d) =>
        {
            Message = string.Empty;
            PhoneNumber = string.Empty;
            ErrorMessage = string.Empty;
            CurrentCallCenterId = 0;
            IsError = false;
            IsLoading = false;
            // Must come after the Message and PhoneNumber resets, because those setters turn
            // validation back on.
            IsValidationEnabled = false;

            // With validation off, these notifications make bindings re-read the indexer and get
            // empty errors.
            OnPropertyChanged(nameof(Error));
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(PhoneNumber));

            base.CloseCommand.Execute(d);
        });

        /// <summary>
        /// Joins the non-empty messages for both fields with a comma, and is empty when both pass
        /// or validation is off.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Join(',', ValidateProps.Where((s) => !string.IsNullOrEmpty(s)));
            }
        }

        #region IDataErrorInfo Implementation

        /// <summary>
        /// Column names other than Message and PhoneNumber always give an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                {
                    return string.Empty;
                }

                var result = string.Empty;
                switch (columnName)
                {
                    case nameof(Message):
                        // A null or empty message fails first. After that, more than 1300
                        // characters fails, so exactly 1300 passes.
                        if (string.IsNullOrEmpty(Message))
                        {
                            result = "Message cannot be empty.";
                        }
                        else if (Message.Length > 1300)
                        {
                            result = "Message can be at most 1300 characters.";
                        }
                        break;

                    case nameof(PhoneNumber):
                        // An optional "+" with one or two digits may precede the ten digits. The
                        // send step adds "+1" only when the "+" is absent.
                        if (string.IsNullOrEmpty(PhoneNumber) || !Regex.Match(PhoneNumber, @"^(\+\d{1,2}\s?)?\(?\d{3}\)?[\s.-]?\d{3}[\s.-]?\d{4}$").Success) // Matches formats like: +1 (123) 456-7890, 123-456-7890, (123)4567890.
                        {
                            result = "Please enter a valid phone number.";
                        }
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Rebuilt from the indexer on every read, so it always reflects the current field values.
        /// </summary>
        public string[] ValidateProps => new[] { this[nameof(Message)], this[nameof(PhoneNumber)] };

        /// <summary>
        /// For a new dialog, validation is off and this is true, so SendSmsCommand returns at once.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(Error) || !IsValidationEnabled;

        #endregion
    }
}
