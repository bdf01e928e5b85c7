/*
 * Form for setting a price. The user either picks one of the rates from IRatesProcessor or types a
 * value when no rates came back. The constructor marks the form as loading and starts fetching
 * rates in the background. When the fetch ends, whether it succeeds or fails, the UI thread clears
 * IsLoading and publishes the list. IsRatesMode, true when the list is not empty, decides which
 * field is validated and which value goes into the command parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    internal class SetPriceViewModel : BaseActionViewModel
    {
        private readonly IRatesProcessor _ratesProcessor;
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private decimal _value;
        private RateItem? _selectedRate;
        private IReadOnlyList<RateItem> _rates;

        public SetPriceViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
            IRatesProcessor ratesProcessor, RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications, ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            // Starts as an empty list so IsRatesMode reads false, and _rates.Count never meets
            // null before loading finishes.
            _rates = new List<RateItem>();
            _ratesProcessor = ratesProcessor;
            _analyticsTracker = analyticsTracker;

            // Set before loading starts, so the indexer reports no errors until the rates have
            // arrived.
            IsLoading = true;
            // Captured by the lambda. If GetPricesAsync throws, this stays the empty list and the
            // form falls back to typed-price mode.
            IReadOnlyList<RateItem> rates = new List<RateItem>();
            _ = Task.Factory.StartNew(async () =>
            {
                try
                {
                    rates = await _ratesProcessor.GetPricesAsync();
                }
                finally
                {
                    // The setters raise change notifications for bound controls, so the results
                    // are applied on the UI thread through the WPF dispatcher, not on the pool
                    // thread that awaited the rates.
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
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public RateItem? SelectedRate
        {
            get => _selectedRate;
            set
            {
                _selectedRate = value;
                OnPropertyChanged(nameof(SelectedRate));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public IReadOnlyList<RateItem> Rates
        {
            get => _rates;
            set
            {
                _rates = value;
                OnPropertyChanged(nameof(Rates));
                OnPropertyChanged(nameof(IsRatesMode));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Switches the form between choosing a rate and typing a price. The Rates setter raises
        /// its change notification.
        /// </summary>
        public bool IsRatesMode => _rates.Count > 0;

        public override string this[string columnName]
        {
            get
            {
                // No errors are reported while rates load, because the mode is not known yet.
                if(IsLoading)
                    return string.Empty;

                var result = string.Empty;
                if (!IsRatesMode)
                {
                    // The int cast truncates, so a typed 0.75 counts as 0 and is rejected, while
                    // 1.2 passes.
                    if (columnName == nameof(Value) && (int) Value <= 0)
                        result = "Price should be positive non-zero value.";
                }
                else
                {
                    // In rates mode only the selection is checked, and Value is ignored.
                    if (columnName == nameof(SelectedRate) && SelectedRate == null)
                        result = "Price should be selected.";
                }

                return result;
            }
        }

        public override string[] ValidateProps => new[]
        {
            this[nameof(Value)],
            this[nameof(SelectedRate)]
        };

        public override string CommandDisplayName => "Set Price";

        public override ICommand ApplyCommand
        {
            get
            {
                return ApplyCommandWithLoading(async () =>
                {
                    await ExecuteCommand<SetPriceRequest>();
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.SetPrice, new { Price = Value });
                }, CommandDisplayName);
            }
        }

        /// <summary>
        /// The chosen number is truncated by the int cast, so a rate of 12.99 is sent as 12. In
        /// rates mode with nothing selected, the ?? fallback sends 0.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams() =>
            new PriceCommandParams { Price = (int) ((IsRatesMode ? SelectedRate?.Rate : Value) ?? 0) };
    }
}
