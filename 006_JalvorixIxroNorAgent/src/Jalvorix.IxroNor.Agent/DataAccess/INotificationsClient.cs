/*
 * Fetches notifications; ICallCenterClient declares a method with this same signature.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface INotificationsClient
{
    Task<GetNotificationsResponse> GetNotificationsAsync();
}
