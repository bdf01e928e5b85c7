/*
 * Collects a ticket number and a price for a Zeag set-price command. Construction starts a
 * background load of rates. If any rates arrive, the form switches to rates mode, where a rate
 * must be picked; otherwise a manual decimal Value is used. The validation indexer stays silent
 * until the ticket number is first edited. Apply sends a SetPriceRequest and then records
 * analytics. GetRevenueControlCommandParams turns whichever price applies into an integer.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Zeag
{
    internal class ZeagSetPriceViewModel : BaseActionViewModel
    {
        private readonly IRatesProcessor _ratesProcessor;
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private decimal _value;
        private RateItem? _selectedRate;
        private IReadOnlyList<RateItem> _rates = new List<RateItem>();
        private string _ticketNumber;

        public ZeagSetPriceViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, IRatesProcessor ratesProcessor, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger)
               : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _ratesProcessor = ratesProcessor;
            _analyticsTracker = analyticsTracker;
            // Validation stays off until the TicketNumber setter turns it on, so a freshly opened
            // form shows no errors.
            IsValidationEnabled = false;
            IsLoading = true;
            // The local list starts empty, so if GetPricesAsync throws, the finally block still
            // publishes an empty list and the form stays in manual-value mode.
            IReadOnlyList<RateItem> rates = new List<RateItem>();

            // The constructor does not wait for this task. It returns while IsLoading is true and
            // Rates is still empty.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    rates = await _ratesProcessor.GetPricesAsync();
                }
                finally
                {
                    // The lambda runs on a thread-pool thread, so IsLoading and Rates are set
                    // through the application dispatcher, where the bound UI can see the change
                    // notifications.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsLoading = false;
                        Rates = rates;
                    });
                }
            });
        }

        public decimal Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged();
                // HasErrors is notified as well, because Value feeds the validation result.
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public RateItem? SelectedRate
        {
            get => _selectedRate;
            set
            {
                _selectedRate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public IReadOnlyList<RateItem> Rates
        {
            get => _rates;
            set
            {
                _rates = value;
                OnPropertyChanged();
                // IsRatesMode is derived from _rates, so it is notified together with Rates.
                OnPropertyChanged(nameof(IsRatesMode));
            }
        }

        /// <summary>
        /// True when at least one rate is loaded. This decides which price field is validated and
        /// which is sent.
        /// </summary>
        public bool IsRatesMode => _rates.Count > 0;

        public string? TicketNumber
        {
            get => _ticketNumber;
            set
            {
                _ticketNumber = value;
                // Any edit, including clearing the field, turns validation on for every field from
                // then on.
                IsValidationEnabled = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Returns an empty string for no error. For example, in rates mode with SelectedRate null
        /// and TicketNumber "A1", the SelectedRate entry returns the selection message, and the
        /// Value entry returns empty because Value is checked only when no rates are loaded.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                {
                    return string.Empty;
                }

                string result = string.Empty;

                if (columnName.Equals(nameof(TicketNumber)))
                {
                    if (string.IsNullOrEmpty(TicketNumber))
                    {
                        result = "Ticket number should be non empty.";
                    }
                }
                else
                {
                    if (IsRatesMode)
                    {
                        if (columnName == nameof(SelectedRate) && SelectedRate == null)
                        {
                            result = "Price should be selected.";
                        }
                    }
                    else
                    {
                        if (columnName == nameof(Value) && Value <= decimal.Zero)
                        {
                            result = "Price should be greater than 0.";
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gathers messages for the three fields in a fixed order. An empty string means that field
        /// passed.
        /// </summary>
        public override string[] ValidateProps => new[] { this[nameof(Value)], this[nameof(SelectedRate)], this[nameof(TicketNumber)] };

        public override string CommandDisplayName => "Set Price";

        public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
                {
                    await ExecuteCommand<SetPriceRequest>();
                    // Reached only if ExecuteCommand completes without throwing, so a failed
                    // request records no executed-action event.
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.SetPrice, Value);
                }, CommandDisplayName);

        /// <summary>
        /// The ?: operator binds looser than ??, so rates mode uses SelectedRate.Rate, or 0 if
        /// nothing is selected, and manual mode uses Value. The int cast truncates toward zero, for
        /// example 12.75 becomes 12.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams() =>
            new ZeagSetPriceCommandParams { Price = (int)(IsRatesMode ? SelectedRate?.Rate ?? 0 : Value), Ticket = TicketNumber };
    }
}
