/*
 * Form that looks up a ticket by the entered value and switches between a search entry and a
 * result display. IsSearchEnter starts true. A successful lookup stores the returned TicketInfo in
 * Ticket and sets IsSearchEnter to false. NewSearchCommand clears Ticket and sets it back to true.
 * Validation of Value stays off until the field is first assigned.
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
    internal class ShowTicketInfoViewModel : BaseActionViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private string _value;
        private TicketInfo _ticket;
        /// <summary>
        /// True means the search entry is shown; false means a found ticket is on display.
        /// </summary>
        private bool _isSearchEnter = true;

        public ShowTicketInfoViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications, ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            IsValidationEnabled = false;
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                // Validation turns on at the first assignment, even an empty one, and stays on.
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public bool IsSearchEnter
        {
            get => _isSearchEnter;
            set
            {
                _isSearchEnter = value;
                OnPropertyChanged(nameof(IsSearchEnter));
            }
        }

        public TicketInfo Ticket
        {
            get => _ticket;
            set
            {
                _ticket = value;
                OnPropertyChanged(nameof(Ticket));
            }
        }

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

        public override string CommandDisplayName => "Show Ticket Info";

        public override ICommand ApplyCommand
        {
            get
            {
                return ApplyCommandWithLoading(async () =>
                {
                    var result = await ExecuteCommand<ShowTicketInfoRequest, TicketInfoResponse>();
                    // A null response or Success false leaves Ticket and IsSearchEnter unchanged,
                    // so the user stays on the search entry.
                    if (result?.Success == true)
                    {
                        Ticket = result.TicketInfo;
                        IsSearchEnter = false;
                    }

                    // Sent whether or not the lookup succeeded, as long as the command did not
                    // throw. The searched value becomes a Ticket key through the tracker's
                    // reflection.
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket, new { Ticket = Value });
                }, CommandDisplayName);
            }
        }

        /// <summary>
        /// A new command object is returned on each get. It goes back to search mode without
        /// clearing Value, so the previous ticket number stays in the field.
        /// </summary>
        public ICommand NewSearchCommand => new ErrorHandlingDelegateCommand(() =>
        {
            IsSearchEnter = true;
            Ticket = null;
        });

        public override IRevenueControlCommandParams GetRevenueControlCommandParams() =>
            new TicketCommandParams { Ticket = Value };
    }
}
