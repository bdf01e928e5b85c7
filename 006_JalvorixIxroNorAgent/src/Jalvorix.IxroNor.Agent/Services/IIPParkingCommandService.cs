/*
 * IPParking operations for a lane; every method takes both the revenue-control settings and the
 * lane. Besides parker info and generic command execution that returns a base response, it covers
 * a lost-ticket command from a start time, history lookups by search text, and the last movements
 * at a terminal.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IIPParkingCommandService
{
    Task<IPParkingParkerInfo> LoadParkerInfoAsync(RevenueControlSettings revenueControlSettings, Lane lane);

    Task<IPParkingBaseCommandResponse> ExecuteCommandAsync(RevenueControlSettings revenueControlSettings, Lane lane, IPParkingCommand command);

    Task LostTicketCommandAsync(RevenueControlSettings revenueControlSettings, Lane lane, DateTimeOffset startTime);

    Task<List<TransientDetailEventDto>> LoadRecentHistoryAsync(RevenueControlSettings revenueControlSettings, Lane lane, string searchText);

    Task<DetailsWithHistoryDto> LoadDetailsWithHistoryAsync(RevenueControlSettings revenueControlSettings, Lane lane, string searchText);

    Task<TerminalMovementsDto> GetLastMovementsForTerminalAsync(RevenueControlSettings revenueControlSettings, Lane lane);
}
