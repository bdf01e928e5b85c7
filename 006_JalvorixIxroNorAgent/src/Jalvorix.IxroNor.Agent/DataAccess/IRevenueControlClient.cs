/*
 * Reads validation discounts, rates, lane data and per-vendor action lists as RestResponse
 * wrappers, and runs revenue control commands through one generic method.
 */
using RestSharp;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IRevenueControlClient
{
    Task<RestResponse<RevenueValidationDiscountsResponse>> GetValidationDiscountsAsync(long lotId, string callId);
    Task<RestResponse<RevenueRatesResponse>> GetRatesAsync(long lotId, string callId);
    /// <summary>
    /// Returns the body typed as the caller's TResponse, which must derive from Response, instead
    /// of a RestResponse wrapper.
    /// </summary>
    Task<TResponse> ExecuteRevenueControlCommandAsync<TResponse>(IRevenueControlCommandRequest commandRequest)
        where TResponse : Response;

    Task<RestResponse<GetDataparkLaneResponse>> GetDataparkLaneAsync(GetDataparkLaneRequest requestData);
    Task<RestResponse<AmanoOneGetActionsResponse>> GetAmanoOneActionsAsync();
    Task<RestResponse<IPParkingGetActionsResponse>> GetIPParkingActionsAsync();
    Task<RestResponse<ParkingBaseGetActionsResponse>> GetParkingBaseActionsAsync();
    Task<RestResponse<ResolveParkingGetActionsResponse>> GetResolveParkingActionsAsync();
}
