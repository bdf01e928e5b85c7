/*
 * Form for sending a set-lost-ticket command with a ticket number entered by the user. Validation
 * stays off until Value is first assigned; after that, a null or empty Value produces an error
 * message. Applying runs the command with SetLostTicketRequest, builds TicketCommandParams from
 * Value, and then reports the LostTicket action.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    internal class SetLostTicketViewModel : BaseActionViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;

        private string _value;

        public SetLostTicketViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications, ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            // Off at the start, so a freshly opened form shows no error for its empty field.
            IsValidationEnabled = false;
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                // Any assignment, even an empty string, turns validation on, and nothing here
                // turns it off again. HasErrors is raised again so bound controls re-evaluate it.
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Returns the error text for one property, where an empty string means valid. Only Value
        /// is checked.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                    return string.Empty;

                var result = string.Empty;
                if (columnName == nameof(Value) && string.IsNullOrEmpty(Value))
                    result = "Parameter must have non empty value.";

                return result;
            }
        }

        public override string[] ValidateProps => new[]
        {
            this[nameof(Value)]
        };

        public override string CommandDisplayName => "Set Lost Ticket";

        public override ICommand ApplyCommand
        {
            get
            {
                return ApplyCommandWithLoading(async () =>
                {
                    await ExecuteCommand<SetLostTicketRequest>();
                    // Runs only if the awaited command completes without throwing. No data object
                    // is passed, so the event holds just the call fields, Provider and
                    // rc_lost_ticket_set_price.
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.LostTicket);
                }, CommandDisplayName);
            }
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams() =>
            new TicketCommandParams { Ticket = Value };
    }
}
