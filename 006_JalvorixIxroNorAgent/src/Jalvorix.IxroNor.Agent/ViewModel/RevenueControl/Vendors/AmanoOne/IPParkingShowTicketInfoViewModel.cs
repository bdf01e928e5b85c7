/*
 * Looks up parker information for a lane's terminal and shows it. ApplyCommand clears earlier
 * info, sends a GetParkerInfo command to the lane code, and deserializes the JSON response. It
 * shifts the entry time by a lot-time-zone offset before showing the result. The result, or null
 * when nothing was found, is then published for autofilling, and the lookup is recorded in
 * analytics.
 */
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.Utils;
using System.Text.Json;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;

internal class IPParkingShowTicketInfoViewModel: BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly IAutofillingDataPublisher _autofillingDataPublisher;
    private readonly Lane _lane;
    private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
    private readonly Lot _lot;

    public IPParkingShowTicketInfoViewModel(IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lane lane,
        ILogger logger,
        IAutofillingDataPublisher autofillingDataPublisher,
        ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, 
        Lot lot)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;
        _autofillingDataPublisher = autofillingDataPublisher;
        _lane = lane;
        _lot = lot;
        _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    private IPParkingParkerInfo? _parkerInfo;
    public IPParkingParkerInfo? ParkerInfo
    {
        get => _parkerInfo;
        set
        {
            _parkerInfo = value;
            OnPropertyChanged(nameof(ParkerInfo));
            OnPropertyChanged(nameof(IsParkerInfoVisible));
        }
    }

    public bool IsParkerInfoVisible => _parkerInfo != null;

    private bool _isSearchEnter = true;
    public bool IsSearchEnter
    {
        get => _isSearchEnter;
        set
        {
            _isSearchEnter = value;
            OnPropertyChanged(nameof(IsSearchEnter));
        }
    }

    public override string CommandDisplayName => "Show Ticket Info";

    public override ICommand ApplyCommand =>
        ApplyCommandWithLoading(async () =>
        {
            // Cleared first, so after a failed lookup both the screen and the autofill publish
            // below see null.
            ParkerInfo = null;
            var response = await ExecuteCommand<ShowTicketInfoRequest, IPParkingExecuteActionResponse>(commandName: CommandDisplayName);
            if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
            { 
                // JsonSerializer throws on malformed content. The loading wrapper still clears its
                // flag because of its finally block.
                var parkerInfo = JsonSerializer.Deserialize<IPParkingParkerInfo>(response.ResponseContent);
                if (parkerInfo != null)
                {
                    // Add Time Zone Offset
                    int timeZoneOffsetHour = parkerInfo.EntryTime.HasValue ? _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, parkerInfo.EntryTime.Value): 0;
                    // Adds the offset in hours. For example, an entry at 10:00 with an offset of
                    // -5 becomes 05:00. A missing entry time uses offset 0 and stays null.
                    parkerInfo.EntryTime = parkerInfo.EntryTime?.AddHours(timeZoneOffsetHour);
                    ParkerInfo = parkerInfo;
                }
            }

            // Runs after every lookup, including failed ones, so earlier autofill data is replaced
            // with null.
            _autofillingDataPublisher.PublishIPParkingAutofilling(ParkerInfo);

            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket);
        }, CommandDisplayName);

    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        // The lane code is sent as the terminal address and is the only input the command needs.
        return new IPParkingExecuteActionCommandParams
        {
            TerminalAddress = _lane.FacilityLaneCode,
            Command = IPParkingCommand.GetParkerInfo
        };
    }
}
