/*
 * Declares calls that read SIP data and set queue or agent status, each returning a RestSharp
 * RestResponse so callers can inspect the HTTP outcome as well as the typed body.
 */
using RestSharp;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface ICallCenterLiteClient
{
    Task<RestResponse<GetCallCenterLiteSipDataResponse>> GetCallCenterLiteSipData();
    Task<RestResponse<Response>> SetQueueStatus(SetCCLQueueStatusRequest request);
    Task<RestResponse<Response>> SetAgentStatus(SetCCLAgentStatusRequest request);
}
