/*
 * Backs the form that sets a lost ticket for a FlashParcs lot. The user picks an entry date and
 * one of the rates, which are loaded in the background when the form is built, and the chosen
 * values become the command parameters. Rate loading hands its result back through the WPF
 * dispatcher, which also clears the loading flag. Validation stays silent until the user first
 * changes a field. Building the parameters also publishes the same values for autofilling.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;

internal class FlashParcsSetLostTicketViewModel : BaseActionViewModel
{
    private readonly IRatesProcessor _ratesProcessor;
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;

    private readonly Lot _lot;

    private DateTime _entryDate;
    private RateItem _selectedRate;
    private IReadOnlyList<RateItem> _rates;

    public DateTime EntryDate
    {
        get => _entryDate;
        set
        {
            _entryDate = value;
            // Editing either field turns validation on; until then the indexer reports no errors,
            // so a fresh form does not show the missing-price message.
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(EntryDate));
        }
    }

    public RateItem SelectedRate
    {
        get => _selectedRate;
        set
        {
            _selectedRate = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(SelectedRate));
            // HasErrors is re-raised here because the rate is the only validated field; the
            // EntryDate setter does not re-raise it.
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
        }
    }

    public FlashParcsSetLostTicketViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        IRatesProcessor ratesProcessor,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        ILogger logger,
        Lot lot,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
        IAutofillingDataPublisher autofillingDataPublisher)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _ratesProcessor = ratesProcessor;
        _analyticsTracker = analyticsTracker;
        _autofillingDataPublisher = autofillingDataPublisher;
        _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
        _lot = lot;
        // Defaults to the local current time; its kind is stripped later, when the parameters are
        // built.
        _entryDate = DateTime.Now;
        IsValidationEnabled = false;

        // IsLoading stays true until the background load below finishes, whether it succeeds or
        // fails.
        IsLoading = true;
        _rates = new List<RateItem>();

        Task.Factory.StartNew(async () =>
        {
            // Starts as an empty list so that a failed request still assigns an empty list to
            // Rates.
            IReadOnlyList<RateItem> rates = new List<RateItem>();
            try
            {
                rates = await _ratesProcessor.GetRatesAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Rates getting failed.");
                _wpfNotifications.Error($"Rates getting failed: {e.Message}.");
            }
            finally
            {
                // Marshalled through the dispatcher so the bound properties change on the UI
                // thread; it sits in finally so the loading flag is cleared even after an error.
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        IsLoading = false;
                        Rates = rates;
                    });
            }
        });
    }

    #region [ Validation ]

    public override string this[string columnName]
    {
        get
        {
            var error = String.Empty;
            // No error is returned until a field has been edited, which also leaves every
            // ValidateProps entry empty.
            if (!IsValidationEnabled)
            {
                return error;
            }

            switch (columnName)
            {
                case nameof(SelectedRate):
                    if (SelectedRate == null)
                    {
                        error = "Price should be selected.";
                    }

                    break;
            }

            return error;
        }
    }

    /// <summary>
    /// One entry per validated property; an empty string means that property passed.
    /// </summary>
    public override string[] ValidateProps =>
    [
        this[nameof(SelectedRate)]
    ];

    #endregion

    public override string CommandDisplayName => "Set Lost Ticket";
    public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
        await ExecuteCommand<SetLostTicketRequest>(), CommandDisplayName);

    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        // PriceId is null when no rate is chosen. SpecifyKind keeps the same clock value and only
        // drops the Local tag, so 14:30 local is sent as 14:30 with no zone.
        var requestData = new FlashParcsSetLostTicketCommandParams
        {
            PriceId = SelectedRate?.Id,
            EntryDateTime = DateTime.SpecifyKind(EntryDate, DateTimeKind.Unspecified)
        };

        // Publishes the set-lost-ticket values for autofilling each time the parameters are built,
        // using the rate's Name as the price rather than its Id; the other three slots are null.
        _autofillingDataPublisher.PublishFlashAutofilling(validateTicketParams: null,
            setLostTicketParams: new FlashParcsMappingSetLostTicketCmdParams
            {
                EntryDateTime = requestData.EntryDateTime,
                Price = SelectedRate?.Name
            },
            showTicketInfoResult: null,
            passBackSearcParams: null);

        return requestData;
    }
}
