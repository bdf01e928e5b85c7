/*
 * Signs the agent user in and out, either through Azure AD via MSAL or with an IxroNor user name
 * and password. SignIn is the entry point. The Azure path acquires a token, silently if possible
 * and otherwise interactively, while the credential path only validates the fields. Both paths
 * publish a LoginEvent. IxroNorAuthenticateAsync exchanges an MSAL result, explicit credentials or
 * a stored session for IxroNor AuthInfo, and records the mode in _authMode. LogoutAsync reads that
 * recorded mode to decide whether to clear MSAL's account cache or the stored credential session
 * before logging out of the service.
 */
using System.Net;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class AuthenticationService : IAuthenticationService
{
    private IIxroNorClient _client;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAnalyticsTrackerService _analyticsTracker;
    private readonly ILogger<AuthenticationService> _logger;
    /// <summary>
    /// Sent to the service together with Azure tokens; it defaults to "azure" when not configured.
    /// </summary>
    private readonly string ProviderName;

    #region Azure Settings

    private readonly IPublicClientApplication _app;
    private readonly string[] _scopes;

    #endregion

    #region Windows Settings

    public IAccount Account { get; private set; }

    #endregion

    /// <summary>
    /// Set by IxroNorAuthenticateAsync and read by LogoutAsync to choose the logout path.
    /// </summary>
    private AppAuthMode _authMode;
    public AuthInfo AuthInfo { get; set; }

    public bool IsLoggedIn { get; set; }

    public AuthenticationService(
        IOptions<AzureSettings> settings, 
        IIxroNorClient client, 
        IEventAggregator eventAggregator, 
        IAnalyticsTrackerService analyticsTracker,
        ILogger<AuthenticationService> logger)
    {
        _client = client;
        _eventAggregator = eventAggregator;
        _analyticsTracker = analyticsTracker;
        _logger = logger;

        // The Instance setting is a format string whose {0} is replaced by TenantId; the second
        // argument asks MSAL to validate the authority.
        _app = PublicClientApplicationBuilder
            .Create(settings.Value.ClientId)
            .WithAuthority(string.Format(settings.Value.Instance, settings.Value.TenantId), true)
            .WithDefaultRedirectUri()
            .Build();

        _scopes = ["openid", "profile"];
        ProviderName = settings.Value.ProviderName ?? "azure";

        if (settings.Value.UseCache)
        {
            // Hooks CacheHelper's serialization onto the MSAL user token cache, which
            // GetAccountsAsync reads from.
            CacheHelper.EnableSerialization(_app.UserTokenCache);
        }
    }

    public async Task<AuthenticationResult> AzureAuthenticateAsync()
    {
        var accounts = (await _app.GetAccountsAsync()).ToList();
        AuthenticationResult result = null;

        try
        {
            // Uses the first cached account and forces a refresh, so a new token is requested
            // instead of a cached one being returned.
            var res = await _app
                .AcquireTokenSilent(_scopes, accounts.FirstOrDefault())
                .WithForceRefresh(true)
                .ExecuteAsync().ConfigureAwait(false);

            result = res;
        }
        catch (MsalUiRequiredException)
        {
            _logger.LogInformation("Acquire azure token silent failed, need to authenticate in azure");
        }
        catch
        {
            // Any other failure logs out, warns the user on the UI thread, shuts the application
            // down and returns null.
            await LogoutAsync();
            
            return await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                MessageBox.Show("Azure authentication failed, please contact your system administrator", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.Shutdown();
                return result;
            });
        }

        Account = result?.Account;
        IsLoggedIn = result != null;

        return result;
    }

    public async Task<Result<bool>> IxroNorAuthenticateAsync(AuthenticationResult authResult, CredentialEventArgs credentials)
    {
        _authMode = credentials.AuthMode;
        Result<AuthInfo> authInfo;

        // Azure forwards the MSAL result. Any other mode uses explicit credentials, or, when none
        // are given, resumes the session saved by an earlier successful credential login.
        switch (_authMode)
        {
            case AppAuthMode.Azure:
                authInfo = await _client.AuthorizeAsync(authResult, ProviderName);
                break;

            default:
                if (credentials.Credential != null)
                {
                    authInfo = await _client.AuthorizeByCredentialsAsync(
                        credentials.Credential.UserName, credentials.Credential.Password);
                }
                else
                {
                    var saved = CredentialStore.TryLoad();
                    // A missing store entry or session id yields an error result without calling
                    // the service.
                    authInfo = saved?.SessionId != null
                        ? await _client.ResumeSessionAsync(saved.SessionId)
                        : Result<AuthInfo>.Error("No saved IxroNor session.");
                }
                break;
        }

        if (authInfo.Value == null)
        {
            _logger.LogInformation("IxroNor authentication failed");

            // Clearing the store on failure keeps a rejected saved session from being resumed on
            // the next attempt.
            if (_authMode == AppAuthMode.IxroNor) CredentialStore.Clear();

            // Invoke blocks until the user dismisses the message box.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show("Failed to authenticate in IxroNor service, please check service availability and claim mappings settings", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                IsLoggedIn = false; 
            });
            
            return Result<bool>.Error(authInfo.ErrorMessage);
        }

        AuthInfo = authInfo.Value;
        IsLoggedIn = true;

        if (_authMode == AppAuthMode.IxroNor)
        {
            // Only credential logins are saved; this is the data the resume branch above reads.
            CredentialStore.Save(authInfo.Value);
        }

        // Falls back to the user id when there is no display name.
        _analyticsTracker.TrackLoggedInEvent(authInfo.Value.DisplayName ?? authInfo.Value.UserId.ToString());

        _logger.LogInformation("IxroNor authentication success {UserId}", authInfo.Value.UserId);
            
        return Result<bool>.Ok(true);
    }

    public async Task LogoutAsync()
    {
        if (_authMode == AppAuthMode.Azure)
        {
            _logger.LogInformation("Clearing azure accounts cache");
            var accounts = (await _app.GetAccountsAsync()).ToList();
            // Removes accounts one at a time and re-reads the list after each removal, looping
            // until MSAL reports none.
            while (accounts.Any())
            {
                await _app.RemoveAsync(accounts.First());
                accounts = (await _app.GetAccountsAsync()).ToList();
            }

            _logger.LogInformation("Logout from IxroNor");
            await _client.IxroNorLogout();
        }
        else
        {
            _logger.LogInformation("Logout by credentials from IxroNor");
            // The stored session is cleared before the service logout, so it is gone even if that
            // call throws.
            CredentialStore.Clear();
            await _client.IxroNorByCredentialsLogout();
        }

        IsLoggedIn = false;
        _analyticsTracker.TrackEvent(AnalyticsEventType.LogOut, null);
    }

    public async Task SignInAad(ViewModelBase viewModel)
    {
        _logger.LogInformation("SignInAad entered >>>");

        IEnumerable<IAccount> accounts = await _app.GetAccountsAsync().ConfigureAwait(false);
        IAccount account = accounts.FirstOrDefault();

        try
        {
            // Unlike AzureAuthenticateAsync, this silent call does not force a refresh, so a
            // cached token can satisfy it.
            var authenticationResult = await _app.AcquireTokenSilent(_scopes, account).ExecuteAsync().ConfigureAwait(false);
            Account = authenticationResult.Account;
            IsLoggedIn = true;
        }
        catch (MsalUiRequiredException msalEx)
        {
            // There is no token in the cache or acquiring a token silently failed                        
            _logger.LogWarning(msalEx, "Acquire token silent failed.");

            try
            {
                // SelectAccount makes the user pick an account even when one is cached.
                var builder = _app.AcquireTokenInteractive(_scopes).WithAccount(account).WithPrompt(Prompt.SelectAccount);

                // Without an embedded web view, the system browser is used instead.
                if (!_app.IsEmbeddedWebViewAvailable())
                {
                    // If on windows and has no webView2Runtime installed
                    builder = builder.WithUseEmbeddedWebView(false);
                }

                var authenticationResult = await builder.ExecuteAsync().ConfigureAwait(false);
                Account = authenticationResult.Account;
                IsLoggedIn = true;
            }
            catch (MsalException ex)
            {
                _logger.LogError(ex, "Sign in via AAD failed.");

                // access_denied is treated as a user cancel; other errors append the error code
                // and inner message before logging.
                if (ex.ErrorCode == "access_denied")
                {
                    _logger.LogInformation("The user canceled sign in.");
                }
                else
                {
                    var message = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message += "Error Code: " + ex.ErrorCode +
                                   "Inner Exception : " + ex.InnerException.Message;
                    }

                    _logger.LogError(message);
                }

                viewModel.IsError = true;
                viewModel.ErrorMessage = "Login failed";
            }
        }
        finally
        {
            // Publishes with a null payload whenever Account is non-null after the attempt; the
            // credential path in SignIn publishes CredentialEventArgs instead.
            if (Account != null)
            {
                _eventAggregator.GetEvent<LoginEvent>()
                    .Publish(null);
            }

            _logger.LogInformation("SignInAad exit <<<");
        }
    }

    public async Task SignIn(LoginUserControlViewModel viewModel)
    {
        _logger.LogInformation("SignIn entered >>>");

        try
        {
            // AuthMode values other than Azure and IxroNor fall through the switch and do nothing.
            switch (viewModel.AuthMode)
            {
                case AppAuthMode.Azure:
                    await SignInAad(viewModel);
                    break;

                case AppAuthMode.IxroNor:
                    // Empty fields throw into the catch below, which turns the message into the
                    // view model's error text: "Login failed: Username and password should be
                    // filled."
                    if (string.IsNullOrEmpty(viewModel.Username) || string.IsNullOrEmpty(viewModel.Password))
                    {
                        throw new Exception("Username and password should be filled.");
                    }

                    var args = new CredentialEventArgs
                    {
                        AuthMode = viewModel.AuthMode,
                        Credential = new NetworkCredential(viewModel.Username, viewModel.Password)
                    };

                    // No authentication happens here; the credentials travel in the LoginEvent
                    // payload to its subscribers.
                    _eventAggregator.GetEvent<LoginEvent>().Publish(args);

                    break;
            }
        }
        catch (Exception e)
        {
            IsLoggedIn = false;
            viewModel.IsError = true;
            _logger.LogError(e, "Login failed.");
            viewModel.ErrorMessage = $"Login failed: {e.Message}";
        }

        _logger.LogInformation("SignIn exit <<<");
    }
}
