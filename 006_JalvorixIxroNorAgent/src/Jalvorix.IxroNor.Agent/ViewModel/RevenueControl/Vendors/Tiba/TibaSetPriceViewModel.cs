/*
 * Holds the input for the Tiba set-price form, where the user picks a rate and may enter a ticket
 * number. The constructor loads rates on a background task. A failed load is reported through the
 * log and a notification, and the result, empty on failure, is always handed to Rates on the UI
 * dispatcher. Validation stays silent until the user first sets SelectedRate or TicketNumber.
 * ApplyCommand is enabled only with a selected rate, and GetRevenueControlCommandParams sends the
 * rate's Id as the price, together with the ticket.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba
{
    internal class TibaSetPriceViewModel : BaseActionViewModel {
        private readonly IRatesProcessor _ratesProcessor;
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private RateItem _selectedRate;
        private IReadOnlyList<RateItem> _rates = new List < RateItem >();
        private string _ticketNumber;

        public RateItem SelectedRate {
            get => _selectedRate;
            set {
                _selectedRate = value;
                // Any edit turns validation on, so errors appear only after the user has touched
                // the form, not when it first opens.
                IsValidationEnabled = true;
                OnPropertyChanged ( nameof( SelectedRate ) );
                OnPropertyChanged ( nameof ( HasErrors ) );
            }
        }

        public IReadOnlyList<RateItem> Rates {
            get {
                return _rates;
            }
            set {
                _rates = value;
                OnPropertyChanged ( nameof ( Rates ) );
            }
        }


        public string TicketNumber {
            get => _ticketNumber;
            set {
                _ticketNumber = value;
                IsValidationEnabled = true;
                OnPropertyChanged ( nameof ( TicketNumber ) );
                OnPropertyChanged ( nameof ( HasErrors ) );
            }
        }

        public override string this [ string columnName ] {
            get {
                // Until the first edit, every column reports no error, because the constructor
                // starts IsValidationEnabled as false.
                if (!IsValidationEnabled) {
                    return string.Empty;
                }

                string result = string.Empty;
                switch (columnName) {
                    case nameof ( TicketNumber ):
                        // An empty or null ticket is accepted, but any non-digit fails, for
                        // example "12A4". char.IsDigit also accepts Unicode decimal digits outside
                        // 0 to 9.
                        if (!string.IsNullOrEmpty ( TicketNumber ) && !TicketNumber.All ( char.IsDigit )) {
                            result = "Ticket number should be numeric value.";
                        }
                        break;
                    case nameof ( SelectedRate ):
                        if ( SelectedRate == null ) {
                            result = "Rate should be selected.";
                        }
                        break;
                }
                return result;
            }
        }

        public override string [] ValidateProps => [
            this [ nameof ( TicketNumber ) ] ,
            this [ nameof ( SelectedRate ) ] ,
        ];

        public TibaSetPriceViewModel (
            IRevenueControlClient revenueControlClient ,
            Common.RevenueControlSettings revenueControlSettings ,
            IRatesProcessor ratesProcessor ,
            RevenueAnalyticsTracker analyticsTracker ,
            IWpfNotificationsService wpfNotifications ,
            ILogger logger ,
            IAutofillingDataPublisher autofillingDataPublisher
            ) : base ( revenueControlClient , revenueControlSettings , wpfNotifications , logger ) {
            _ratesProcessor = ratesProcessor;
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            IsValidationEnabled = false;
            IsLoading = true;

            // Rates are fetched off the UI thread. Exceptions are caught, logged and shown to the
            // user, and rates stays an empty list, so there is nothing to pick.
            _ = Task.Factory.StartNew ( async () => {
                IReadOnlyList<RateItem> rates = [];
                try {
                    rates = await _ratesProcessor.GetRatesAsync ();
                } catch (Exception ex) {
                    _logger.LogError ( ex , "Rates getting failed." );
                    _wpfNotifications.Error ( $"Rates getting failed: { ex.Message }." );
                } finally {
                    // Rates and IsLoading are assigned on the UI dispatcher because WPF bindings
                    // observe them.
                    System.Windows.Application.Current.Dispatcher.Invoke ( () => {
                        IsLoading = false;
                        Rates = rates;
                    } );
                }
            } );
        }

        public override string CommandDisplayName => "Set Price";

        public override ICommand ApplyCommand {
            get {
                return ( ApplyCommandWithLoading ( async () => {
                    await this.ExecuteCommand < SetPriceRequest > ( showErrorNotification: true );

                    // Analytics records the rate's name, not its Id.
                    _analyticsTracker.TrackActionExecuted ( RevenueAnalyticsTracker.Form.SetPrice , new { SetPrice = SelectedRate?.Name } );
                } , ( ) => {
                    // Only a selected rate enables the command, and only SelectedRate is observed
                    // for re-evaluation. A non-numeric ticket number does not disable it here.
                    return SelectedRate != null;
                } , CommandDisplayName ) as ErrorHandlingDelegateCommand )
                .ObservesProperty ( ( ) => SelectedRate );
            }
        }


        public override IRevenueControlCommandParams GetRevenueControlCommandParams ( ) {
            // Price carries the rate's Id parsed as an integer. It is 0 when no rate is selected,
            // and int.Parse throws FormatException for an Id that is not an integer.
            var result = new TibaSetPriceCommandParams {
                Price = int.Parse ( SelectedRate?.Id ?? "0" ) ,
                Ticket = TicketNumber ,
            };
            // Autofill receives the same ticket and Id-based price as text. The ticket is null
            // when none was entered.
            _autofillingDataPublisher.PublishTibaAutofilling ( result.Ticket , result.Price.ToString () , null );

            return result;
        }
    }
}
