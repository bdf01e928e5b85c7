/*
 * Validates a ticket against an account number and offer name entered by the user. Validation
 * starts off so that a fresh form shows no errors. Editing either field turns it on and refreshes
 * HasErrors. The indexer's messages feed ValidateProps and so the inherited Error and HasErrors.
 * ApplyCommand sends the request with the lane's device code and records the entered values in
 * analytics.
 */
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne
{
    internal class AmanoOneValidateTicketViewModel: BaseActionViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly Lane _lane;

        public AmanoOneValidateTicketViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications,
            Lane lane, ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _lane = lane;

            IsValidationEnabled = false;
        }

        private string? _accountNumber;
        private string? _offerName;

        public string? AccountNumber
        {
            get => _accountNumber;
            set
            {
                _accountNumber = value;
                // Once on, validation stays on for the rest of the view model's life.
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(AccountNumber));
                // Raised by hand because HasErrors is computed and has no setter of its own.
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public string? OfferName
        {
            get => _offerName;
            set
            {
                _offerName = value;
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(OfferName));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public override string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                    return string.Empty;

                var result = string.Empty;
                
                switch (columnName)
                {
                    case nameof(AccountNumber):
                        // Must parse as a long. For example "123" and "-5" pass, while "12a", ""
                        // or null fail.
                        if (string.IsNullOrEmpty(AccountNumber) || !long.TryParse(AccountNumber, out _))
                            result = "Please enter numeric account number.";
                        break;
                    case nameof(OfferName):
                        {
                            if (string.IsNullOrEmpty(OfferName))
                                result = "Please enter offer name.";
                            break;
                        }
                }

                return result;
            }
        }

        /// <summary>
        /// Evaluates both fields through the indexer, so the messages stay empty while validation
        /// is off.
        /// </summary>
        public override string[] ValidateProps =>
            new string[] { this[nameof(AccountNumber)], this[nameof(OfferName)] };

        public override string CommandDisplayName => "Validate Ticket";

        public override ICommand ApplyCommand =>
            ApplyCommandWithLoading(async () =>
            {
                // The success result is discarded, and analytics is recorded either way.
                _ = await ExecuteCommand<ValidateTicketRequest>();
                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ValidateTicket, new
                {
                    AccountNumber, OfferName
                });

            }, CommandDisplayName);

        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            return new AmanoOneValidateTicketCommandParams
            {
                DeviceID = _lane.FacilityLaneCode,
                ValidationAccountNumber = long.TryParse(AccountNumber, out var accountNumberResult) ? accountNumberResult : 0,
                ValidationOfferName = OfferName
            };
        }
    }
}
