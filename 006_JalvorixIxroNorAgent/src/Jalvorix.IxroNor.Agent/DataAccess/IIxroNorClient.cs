/*
 * Declares sign-in through a Microsoft.Identity.Client authentication result, a username and
 * password, or a session id, each yielding Result<AuthInfo>. Alongside these are a service URL
 * setter, two logout calls, health checks and a SIP password reset request.
 */
using Microsoft.Identity.Client;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IIxroNorClient
{
    void SetServiceUrl(Uri uri);
    Task<Result<AuthInfo>> AuthorizeAsync(AuthenticationResult authResult, string providerName);
    Task IxroNorLogout();
    Task<Result<AuthInfo>> AuthorizeByCredentialsAsync(string username, string password);
    Task<Result<AuthInfo>> ResumeSessionAsync(string sessionId);
    Task IxroNorByCredentialsLogout();
    Task<bool> IsServiceRunning();
    Task<TestConnectionResponse?> GetTestConnectionResponse();
    Task<bool> RequestIxroNorSipPasswordResetAsync(string username);
}
