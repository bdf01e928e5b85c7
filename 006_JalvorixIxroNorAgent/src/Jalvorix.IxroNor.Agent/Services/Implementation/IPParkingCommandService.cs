/*
 * Sends IP parking commands for one lane to the revenue control backend and turns the JSON replies
 * into typed results. Each method builds a command-params object whose TerminalAddress is the
 * lane's FacilityLaneCode, wraps it with the LotId, LaneId and CallId from the given settings,
 * sends it through the revenue control client and deserializes ResponseContent. A reply counts as
 * usable only when it is non-null, has Success set and carries non-empty content.
 * LoadParkerInfoAsync turns every failure into null, the other request methods throw
 * InvalidOperationException on an unusable reply, and a null lane yields null for the load methods
 * but an exception for the command methods.
 */
using System.Text.Json;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class IPParkingCommandService : IIPParkingCommandService
{
    /// <summary>
    /// Sends every request built here; the generic argument picks the response type,
    /// IPParkingExecuteActionResponse for most calls and the plain Response for the lost-ticket
    /// call.
    /// </summary>
    private readonly IRevenueControlClient _revenueControlClient;
    /// <summary>
    /// Read only for the signed-in agent's names, which are put into command and lost-ticket
    /// parameters.
    /// </summary>
    private readonly IAuthenticationService _authenticationService;

    public IPParkingCommandService(
        IRevenueControlClient revenueControlClient,
        IAuthenticationService authenticationService)
    {
        _revenueControlClient = revenueControlClient;
        _authenticationService = authenticationService;
    }

    /// <summary>
    /// Asks the lane terminal for the current parker with the GetParkerInfo command, sent as a
    /// ShowTicketInfoRequest rather than the ExecuteActionRequest the other commands use. Any
    /// exception, including a JsonException from malformed content, is caught, so null covers a
    /// missing lane, a failed call, an unsuccessful reply and unreadable content alike.
    /// </summary>
    public async Task<IPParkingParkerInfo?> LoadParkerInfoAsync(RevenueControlSettings revenueControlSettings, Lane? lane)
    {
        if (lane is null)
        {
            // While no lane is being displayed, returning here prevents 
            // an unnecessary request that would fail anyway 
            // because the lane is null.
            return null;
        }

        try
        {
            var parameters = new IPParkingExecuteActionCommandParams
            {
                TerminalAddress = lane.FacilityLaneCode,
                Command = IPParkingCommand.GetParkerInfo
            };

            var request = new ShowTicketInfoRequest
            {
                LotId = revenueControlSettings.LotId,
                LaneId = revenueControlSettings.LaneId,
                CallId = revenueControlSettings.CallId,
                CommandParams = parameters
            };

            var response = await _revenueControlClient
                .ExecuteRevenueControlCommandAsync<IPParkingExecuteActionResponse>(request);

            // A successful reply with empty content, e.g. Success true and ResponseContent "",
            // falls through to the null at the end instead of being deserialized.
            if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
            {
                return JsonSerializer.Deserialize<IPParkingParkerInfo>(response.ResponseContent);
            }
        }
        catch
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Runs any IPParkingCommand on the lane terminal and returns the base response parsed from
    /// ResponseContent; unlike the load methods, a missing lane or an unusable reply throws.
    /// </summary>
    public async Task<IPParkingBaseCommandResponse?> ExecuteCommandAsync(
        RevenueControlSettings revenueControlSettings,
        Lane? lane,
        IPParkingCommand command)
    {
        if (lane is null)
        {
            throw new InvalidOperationException("Lane is not selected.");
        }

        // Operator falls back from DisplayName to UserName to "Undefined", so with no AuthInfo at
        // all the value is "Undefined"; HostAddress swaps a null lane code for an empty string,
        // whereas TerminalAddress passes it unchanged.
        var parameters = new IPParkingExecuteActionCommandParams
        {
            TerminalAddress = lane.FacilityLaneCode,
            Command = command,
            Parameters = new Dictionary<string, string>
            {
                ["Operator"] = _authenticationService.AuthInfo?.DisplayName
                    ?? _authenticationService.AuthInfo?.UserName
                    ?? "Undefined",
                ["Reason"] = "Action executed by call center agent via Jalvorix IxroNor app",
                ["HostAddress"] = lane.FacilityLaneCode ?? string.Empty
            }
        };

        var request = new ExecuteActionRequest
        {
            LotId = revenueControlSettings.LotId,
            LaneId = revenueControlSettings.LaneId,
            CallId = revenueControlSettings.CallId,
            CommandParams = parameters
        };

        var response = await _revenueControlClient
            .ExecuteRevenueControlCommandAsync<IPParkingExecuteActionResponse>(request);

        if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
        {
            return JsonSerializer.Deserialize<IPParkingBaseCommandResponse>(response.ResponseContent);
        }

        // When the reply has a Message, that text alone becomes the exception message; only a null
        // Message, or a null reply, produces the longer text with the command name and error code.
        throw new InvalidOperationException(response?.Message ?? $"Execute command {command} failed. Code: {response?.ErrorCode}, Message: {response?.Message}");
    }

    /// <summary>
    /// Creates a lost ticket at the lane with the given start time. UserName takes only
    /// DisplayName, without the UserName fallback used for commands. Only a reply with Success
    /// explicitly false throws; a null reply completes without error.
    /// </summary>
    public async Task LostTicketCommandAsync(
        RevenueControlSettings revenueControlSettings,
        Lane? lane,
        DateTimeOffset startTime)
    {
        if (lane is null)
        {
            throw new InvalidOperationException("Lane is not selected.");
        }

        var parameters = new IPParkingCreateLostTicketParams
        {
            TerminalAddress = lane.FacilityLaneCode,
            HostAddress = lane.FacilityLaneCode,
            UserName = _authenticationService.AuthInfo?.DisplayName,
            StartDateTime = startTime
        };

        var request = new SetLostTicketRequest
        {
            LotId = revenueControlSettings.LotId,
            LaneId = revenueControlSettings.LaneId,
            CallId = revenueControlSettings.CallId,
            CommandParams = parameters
        };

        var response = await _revenueControlClient
            .ExecuteRevenueControlCommandAsync<Response>(request);

        if (response?.Success == false)
        {
            throw new InvalidOperationException(response.Message ?? "Create lost ticket failed.");
        }
    }

    /// <summary>
    /// Fetches recent transient events matching one search term, which is sent under all three keys
    /// LicensePlate, ExternalNumber and InternalNumber; a null searchText is sent as null values.
    /// </summary>
    public async Task<List<TransientDetailEventDto>> LoadRecentHistoryAsync(RevenueControlSettings revenueControlSettings, Lane lane, string? searchText)
    {
        if (lane is null)
        {
            return null;
        }

        var parameters = new IPParkingExecuteActionCommandParams
        {
            TerminalAddress = lane.FacilityLaneCode,
            Command = IPParkingCommand.RecentHistory,
            Parameters = new Dictionary<string, string>
            {
                ["LicensePlate"] = searchText,
                ["ExternalNumber"] = searchText,
                ["InternalNumber"] = searchText
            }
        };

        var request = new ExecuteActionRequest
        {
            LotId = revenueControlSettings.LotId,
            LaneId = revenueControlSettings.LaneId,
            CallId = revenueControlSettings.CallId,
            CommandParams = parameters
        };

        var response = await _revenueControlClient
            .ExecuteRevenueControlCommandAsync<IPParkingExecuteActionResponse>(request);

        if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
        {
            return JsonSerializer.Deserialize<List<TransientDetailEventDto>>(response.ResponseContent);
        }

        throw new InvalidOperationException("Load recent history failed. Code: " + response?.ErrorCode + ", Message: " + response?.Message);
    }

    /// <summary>
    /// Same lookup pattern as the recent-history call, but with the DetailsWithHistory command and
    /// a single DetailsWithHistoryDto as the result.
    /// </summary>
    public async Task<DetailsWithHistoryDto?> LoadDetailsWithHistoryAsync(RevenueControlSettings revenueControlSettings, Lane lane, string searchText)
    {
        if (lane is null)
        {
            return null;
        }

        var parameters = new IPParkingExecuteActionCommandParams
        {
            TerminalAddress = lane.FacilityLaneCode,
            Command = IPParkingCommand.DetailsWithHistory,
            Parameters = new Dictionary<string, string>
            {
                ["LicensePlate"] = searchText,
                ["ExternalNumber"] = searchText,
                ["InternalNumber"] = searchText
            }
        };

        var request = new ExecuteActionRequest
        {
            LotId = revenueControlSettings.LotId,
            LaneId = revenueControlSettings.LaneId,
            CallId = revenueControlSettings.CallId,
            CommandParams = parameters
        };

        var response = await _revenueControlClient
            .ExecuteRevenueControlCommandAsync<IPParkingExecuteActionResponse>(request);

        if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
        {
            return JsonSerializer.Deserialize<DetailsWithHistoryDto>(response.ResponseContent);
        }

        throw new InvalidOperationException("Load details with history failed. Code: " + response?.ErrorCode + ", Message: " + response?.Message);
    }

    /// <summary>
    /// Requests the terminal's latest movements and payments; this command takes no extra
    /// parameters, so only TerminalAddress and Command are set.
    /// </summary>
    public async Task<TerminalMovementsDto?> GetLastMovementsForTerminalAsync(RevenueControlSettings revenueControlSettings, Lane lane)
    {
        if (lane is null)
        {
            return null;
        }

        var parameters = new IPParkingExecuteActionCommandParams
        {
            TerminalAddress = lane.FacilityLaneCode,
            Command = IPParkingCommand.GetLastMovementsAndPaymentsForTerminal
        };

        var request = new ExecuteActionRequest
        {
            LotId = revenueControlSettings.LotId,
            LaneId = revenueControlSettings.LaneId,
            CallId = revenueControlSettings.CallId,
            CommandParams = parameters
        };

        var response = await _revenueControlClient
            .ExecuteRevenueControlCommandAsync<IPParkingExecuteActionResponse>(request);

        if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
        {
            return JsonSerializer.Deserialize<TerminalMovementsDto>(response.ResponseContent);
        }

        throw new InvalidOperationException("Load recent history failed. Code: " + response?.ErrorCode + ", Message: " + response?.Message);
    }
}
