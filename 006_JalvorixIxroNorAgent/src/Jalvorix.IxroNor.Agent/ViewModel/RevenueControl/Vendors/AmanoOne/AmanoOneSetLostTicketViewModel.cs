/*
 * Collects an entry time for a lost ticket on the current lane, sends it as a lost-ticket command
 * and then records the action in analytics. The Value setter raises notifications for both Value
 * and HasErrors, and the apply command observes HasErrors and IsLoading, so clearing the time
 * disables the command until a time is picked again.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;

internal class AmanoOneSetLostTicketViewModel : BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly Lane _lane;
    /// <summary>
    /// Defaults to the local current time, so the form starts with a valid value.
    /// </summary>
    private DateTime? _value = DateTime.Now;

    public AmanoOneSetLostTicketViewModel(IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lane lane,
        Microsoft.Extensions.Logging.ILogger logger)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _lane = lane;
    }

    public DateTime? Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    public override string CommandDisplayName => "Set Lost Ticket";

    public override ICommand ApplyCommand => (ApplyCommandWithLoading(async () =>
            {
                await ExecuteCommand<SetLostTicketRequest>();
                // Tracking runs only if ExecuteCommand completes without throwing; the tracked
                // payload is the selected time.
                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.LostTicket, new { Value });
            }, () => !IsLoading && !HasErrors, CommandDisplayName) as DelegateCommand)
        .ObservesProperty(() => IsLoading)
        .ObservesProperty(() => HasErrors);

    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        // Local time is converted to UTC before formatting with a trailing Z, so 10:00 picked in a
        // zone at UTC+2 is sent as 08:00:00.000Z; a null Value gives a null EntryTimeUTC.
        return new AmanoOneLostTicketCommandParams
        {
            DeviceID = _lane.FacilityLaneCode,
            EntryTimeUTC = Value?.ToUniversalTime().ToString("yyy-MM-ddTHH:mm:ss.fffZ")
        };
    }

    public override string this[string columnName]
    {
        get
        {
            if (!IsValidationEnabled)
            {
                return string.Empty; // Ничего не возвращаем, пока валидация не включена
            }

            var result = string.Empty;
            if (columnName == nameof(Value))
            {
                // Only an empty selection is rejected; any past or future time passes.
                if (!Value.HasValue)
                {
                    result = "Entry time should be selected.";
                }
            }

            return result;
        }
    }

    public override string[] ValidateProps => new[] { this[nameof(Value)] };
}
