/*
 * Drives a Tiba ticket lookup. The user enters a numeric ticket identifier, ApplyCommand queries
 * it, and the view switches between a search-entry state and a results state. IsSearchEnter,
 * Tickets and IsTicketsNotFoundVisible together describe that state. A successful query with
 * tickets leaves search entry, while one with none stays in search entry and shows the not-found
 * message. NewSearchCommand restores the starting state, and validation of the identifier begins
 * only after its first edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba
{
    internal class TibaShowTicketInfoViewModel : BaseActionViewModel {
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private string _value;
        private List<TibaTicketInfo> _tickets;
        private bool _isTicketsNotFoundVisible;
        /// <summary>
        /// Starts true so the form opens on the search entry.
        /// </summary>
        private bool _isSearchEnter = true;

        public TibaShowTicketInfoViewModel (
            IRevenueControlClient revenueControlClient ,
            Common.RevenueControlSettings revenueControlSettings ,
            RevenueAnalyticsTracker analyticsTracker ,
            IWpfNotificationsService wpfNotifications ,
            ILogger logger ,
            IAutofillingDataPublisher autofillingDataPublisher ) : base ( revenueControlClient , revenueControlSettings , wpfNotifications , logger ) {
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            IsValidationEnabled = false;
        }

        public string Value {
            get => _value;
            set {
                _value = value;
                // The first edit enables validation, so an empty field shows no error when the
                // form opens.
                IsValidationEnabled = true;
                OnPropertyChanged ( nameof ( Value ) );
                OnPropertyChanged ( nameof ( HasErrors ) );
            }
        }

        public bool IsSearchEnter {
            get => _isSearchEnter;
            set {
                _isSearchEnter = value;
                OnPropertyChanged ( nameof ( IsSearchEnter ) );
            }
        }


        public List<TibaTicketInfo> Tickets {
            get => _tickets;
            set {
                _tickets = value;
                OnPropertyChanged ( nameof ( Tickets ) );
            }
        }

        public bool IsTicketsNotFoundVisible {
            get => _isTicketsNotFoundVisible;
            set {
                _isTicketsNotFoundVisible = value;
                OnPropertyChanged ( nameof ( IsTicketsNotFoundVisible ) );
            }
        }

        public override string this [ string columnName ] {
            get {
                if (!IsValidationEnabled) {
                    return string.Empty;
                }

                string result = string.Empty;
                if (columnName == nameof ( Value )) {
                    // Once validation is on, empty is also an error: "00123" passes, while "12-3"
                    // and "" fail.
                    if (string.IsNullOrEmpty ( Value ) || !Value.All ( char.IsDigit )) {
                        result = "Ticket identifier should be numeric value.";
                    }
                }
                return result;
            }
        }

        public override string [] ValidateProps => [ this [ nameof ( Value ) ] ];

        public override string CommandDisplayName => "Show Ticket Info";

        public override ICommand ApplyCommand {
            get {
                return ApplyCommandWithLoading ( async () => {
                    // A null response, or one whose Success is not true, leaves the displayed
                    // state unchanged.
                    var result = await this.ExecuteCommand<ShowTicketInfoRequest , TicketInfoResponse> ( null , true );
                    if (result?.Success == true) {
                        // The displayed list comes from TibaTicket, while the found check below
                        // reads Tickets.
                        Tickets = result.TibaTicket;

                        bool isFound = result.Tickets != null && result.Tickets.Any ();
                        IsSearchEnter = !isFound;
                        IsTicketsNotFoundVisible = !isFound;
                    }

                    // Runs after every call that returns, whether or not tickets were found, and
                    // records the identifier as typed.
                    _analyticsTracker.TrackActionExecuted ( RevenueAnalyticsTracker.Form.ShowTicket , new { ID = Value } );
                } , CommandDisplayName );
            }
        }

        /// <summary>
        /// Each get builds a new command, which clears results and returns to the search entry
        /// without touching Value.
        /// </summary>
        public ICommand NewSearchCommand {
            get {
                return new ErrorHandlingDelegateCommand ( ( ) => {
                    IsSearchEnter = true;
                    Tickets = null;
                    IsTicketsNotFoundVisible = false;
                } );
            }
        }


        /// <summary>
        /// Sends the identifier as typed, and publishes it to autofill with no price.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams ( ) {
            var result = new TicketCommandParams {
                Ticket = Value ,
            };
            _autofillingDataPublisher.PublishTibaAutofilling ( result.Ticket , null , null );
            return result;
        }
    }
}
