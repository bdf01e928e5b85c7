/*
 * Login contract in two stages: AzureAuthenticateAsync yields an MSAL AuthenticationResult, which
 * IxroNorAuthenticateAsync then takes along with the user's credentials.
 */
using Microsoft.Identity.Client;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IAuthenticationService
{
    AuthInfo AuthInfo { get; set; }

    IAccount Account { get; }

    bool IsLoggedIn { get; }

    Task<AuthenticationResult> AzureAuthenticateAsync();

    /// <summary>
    /// Requires a result from AzureAuthenticateAsync, so that call has to come first; the outcome
    /// is wrapped in Result&lt;bool&gt;.
    /// </summary>
    Task<Result<bool>> IxroNorAuthenticateAsync(AuthenticationResult authResult, CredentialEventArgs credentials);

    Task LogoutAsync();

    Task SignInAad(ViewModelBase viewModel);

    Task SignIn(LoginUserControlViewModel viewModel);
}
