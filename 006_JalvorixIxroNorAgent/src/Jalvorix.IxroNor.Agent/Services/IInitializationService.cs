/*
 * Initialization, start with user credentials, and asynchronous teardown, plus access to the
 * authentication service.
 */
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IInitializationService
{
    IAuthenticationService AuthService { get; }

    Task InitializeAsync();

    Task StartAsync(CredentialEventArgs credentials);

    Task DestroyAsync();
}
