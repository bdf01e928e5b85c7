namespace Jalvorix.IxroNor.CC4All.Client;

/// <summary>
///     Client that connects to the CC4All SignalR
///     notification service.
/// </summary>
public interface ISignalRClient
{
    /// <summary>
    ///     Start SignalR service.
    /// </summary>
    /// <param name="jwtKey">Jwt Key used for auth</param>
    /// <param name="userId">User Id</param>
    /// <param name="sip">SipAddress</param>
    /// <param name="tenantId">Azure Tenant id of the user</param>
    Task StartAsync(string jwtKey, string userId, string sip, string tenantId);

    /// <summary>
    ///     Stop SignalR
    /// </summary>
    Task StopAsync();

    /// <summary>
    ///     True if SignalR client
    ///     is connected
    /// </summary>
    bool IsConnected { get; }
}
