/*
 * Declares the asynchronous reads of call-center reference data, statistics and settings, plus a
 * single ticket save. Every member returns a Task, and SaveTicketAsync is the only one that
 * reports its outcome as a bool rather than a response or model object.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface ICallCenterClient
{
    Task<GetCallCentersResponse> GetCallCentersAsync();
    Task<GetParkonectCredentialsResponse> GetParkonectCredentialsAsync();
    Task<GetRevenueControlsResponse> GetRevenueControlsAsync();
    Task<GetNotificationsResponse> GetNotificationsAsync();
    Task<GetMonitoringSettingsResponse> GetMonitoringSettingsAsync();
    Task<GetTicketStatusesResponse> GetTicketStatusesAsync();
    Task<GetRegionsResponse> GetRegionsAsync();
    Task<bool> SaveTicketAsync(Ticket ticket);
    Task<GetCallCentersRegionHierarchyResponse> GetCallCenterRegionsHierarchyAsync(List<long> callCenterRegionIds);
    Task<AgentStatistic> GetAgentStatisticAsync();
    /// <summary>
    /// Unlike the other members, this one lacks the Async suffix, but it still returns a Task and
    /// must be awaited.
    /// </summary>
    Task<CallCenterSettings> GetCallCenterSettings();

}
