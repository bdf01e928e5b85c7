/*
 * Holds the input for the Tiba lost-ticket form and turns it into a price. The constructor loads
 * prices on a background task and assigns them to Rates on the UI dispatcher. An empty list keeps
 * the form in manual mode, where Value is the price. A non-empty list switches to rates mode,
 * where a selected rate or the typed CustomValue is the price. The indexer validates against the
 * current mode, ApplyCommand runs the request and records analytics, and
 * GetRevenueControlCommandParams converts the price to whole cents.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Utils;
using System.Windows.Input;
using System.Collections.Generic;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba
{
    internal class TibaSetLostTicketViewModel : BaseActionViewModel {
        private readonly IRatesProcessor _ratesProcessor;
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private decimal? _value;
        private RateItem _selectedRate;
        /// <summary>
        /// Starts as an empty list so IsRatesMode is false and safe to read before the background
        /// load finishes.
        /// </summary>
        private IReadOnlyList<RateItem> _rates = new List < RateItem >();
        private string _customValue;

        public decimal? Value {
            get => _value;
            set {
                _value = value;
                OnPropertyChanged ( nameof ( Value ) );
                OnPropertyChanged ( nameof ( HasErrors ) );
            }
        }

        public RateItem SelectedRate {
            get => _selectedRate;
            set {
                _selectedRate = value;
                OnPropertyChanged ( nameof ( SelectedRate ) );
                OnPropertyChanged ( nameof ( HasErrors ) );
            }
        }

        public IReadOnlyList < RateItem > Rates {
            get => _rates;
            set {
                _rates = value;
                OnPropertyChanged ( nameof ( Rates ) );
                // IsRatesMode is derived only from the list's count, so it is announced again
                // whenever the list is replaced.
                OnPropertyChanged ( nameof ( IsRatesMode ) );
            }
        }

        public bool IsRatesMode => _rates.Count > 0;

        public string CustomValue {
            get => _customValue;
            set {
                _customValue = value;
                OnPropertyChanged ( nameof ( CustomValue ) );
                OnPropertyChanged ( nameof ( HasErrors ) );
            }
        }

        /// <summary>
        /// In manual mode only the Value column can fail, when Value is null, zero or negative. In
        /// rates mode the column name is ignored. Every column reports the error while no rate is
        /// selected and CustomValue is empty or not a number after trimming '$'. For example,
        /// "$12.50" trims to "12.50" and passes, while "abc" fails.
        /// </summary>
        public override string this [ string columnName ] {
            get {
                string result = string.Empty;

                if (!IsRatesMode) {
                    if (columnName == nameof ( Value ) && (!Value.HasValue || Value <= 0) ) {
                        result = "Price should have a value greater than 0.";
                    }
                } else {
                    if ( SelectedRate == null ) {
                        if ( string.IsNullOrEmpty ( CustomValue ) || !decimal.TryParse ( CustomValue.Trim ('$') , out _ ) ) {
                            result = "Price should have a value.";
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// In rates mode an invalid price fills all three entries with the same message, while in
        /// manual mode only the first entry can be non-empty.
        /// </summary>
        public override string [] ValidateProps => [
            this [ nameof ( Value ) ] ,
            this [ nameof ( SelectedRate ) ] ,
            this [ nameof ( CustomValue ) ] ,
        ];

        public TibaSetLostTicketViewModel (
            IRevenueControlClient revenueControlClient ,
            Common.RevenueControlSettings revenueControlSettings ,
            IRatesProcessor ratesProcessor ,
            RevenueAnalyticsTracker analyticsTracker ,
            IWpfNotificationsService wpfNotifications ,
            ILogger logger ,
            IAutofillingDataPublisher autofillingDataPublisher ) : base ( revenueControlClient , revenueControlSettings , wpfNotifications , logger ) {
            _ratesProcessor = ratesProcessor;
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            IsLoading = true;

            // The finally block runs on success or failure, so a failed load still clears
            // IsLoading and leaves Rates empty, which keeps the form in manual mode.
            _ = Task.Factory.StartNew ( async () => {
                IReadOnlyList < RateItem > rates = [];
                try {
                    rates = await _ratesProcessor.GetPricesAsync ();
                } finally {
                    System.Windows.Application.Current.Dispatcher.Invoke ( () => {
                        IsLoading = false;
                        Rates = rates;
                    } );
                }
            } );
        }

        public override string CommandDisplayName => "Set Lost Ticket";

        public override ICommand ApplyCommand {
            get {
                return ( ApplyCommandWithLoading ( async () => {
                    await this.ExecuteCommand < SetLostTicketRequest > ( showErrorNotification: true );

                    // Runs only after ExecuteCommand returns without throwing, and records the
                    // same price expression that GetRevenueControlCommandParams uses.
                    _analyticsTracker.TrackActionExecuted ( RevenueAnalyticsTracker.Form.LostTicket , new { Value = ( !IsRatesMode ? Value : SelectedRate?.Rate ?? decimal.Parse ( CustomValue ?? "0" ) ).GetValueOrDefault () } );
                } , ( ) => {
                    // Enables the command when any one source gives a price: Value above 0, a
                    // selected rate, or CustomValue parsing above 0. No '$' is trimmed here, so
                    // "$5" parses as 0.
                    _ = decimal.TryParse ( CustomValue , out decimal currentValue );
                    bool isValidPrice = Value > 0 || SelectedRate != null || currentValue > decimal.Zero;
                    return isValidPrice;
                } , CommandDisplayName ) as ErrorHandlingDelegateCommand )
                .ObservesProperty ( ( ) => Value )
                .ObservesProperty ( ( ) => SelectedRate )
                .ObservesProperty ( ( ) => CustomValue );
            }
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams ( ) {
            // Because ?? binds tighter than ?:, this reads as manual mode ? Value :
            // (SelectedRate.Rate ?? parsed CustomValue), and a null Value becomes 0.
            var price = ( !IsRatesMode ? Value : SelectedRate?.Rate ?? decimal.Parse ( CustomValue ?? "0" ) ).GetValueOrDefault ();
            // Autofill receives the price in currency units as text, not in cents.
            _autofillingDataPublisher.PublishTibaAutofilling ( null , price.ToString () , null );
            // For example, 12.50 becomes 1250. Math.Round on a decimal rounds midpoints to even,
            // so 1.005 gives 100.5 and then 100.
            return new PriceCommandParams {
                Price = (int)System.Math.Round ( price * 100 ) ,
            };
        }
    }
}
