/*
 * Drives a login panel with two modes, Azure and IxroNor, plus an IxroNor password-reset form. The
 * Login command copies the password out of the PasswordBox when it is hidden, then hands this
 * whole object to the authentication service. The reset commands open and close the form and
 * report results through ResetStatusMessage, IsResetSuccess and ErrorMessage. After a logout event
 * it refreshes the call-center type, clears the credentials and drops IxroNor mode if that mode is
 * no longer available.
 */
using System.Windows.Controls;
using Prism.Events;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.IxroNor.Agent.DataAccess;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class LoginUserControlViewModel : ViewModelBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IApplicationInfoProvider _applicationInfoProvider;
        private readonly IEventAggregator _eventAggregator;
        private SubscriptionToken _logoutCompletedEvent;
        private readonly IIxroNorClient _ixroNorClient;

        public LoginUserControlViewModel(
            IAuthenticationService authenticationService,
            IApplicationInfoProvider applicationInfoProvider,
            IEventAggregator eventAggregator,
            IIxroNorClient ixroNorClient
        )
        {
            _authenticationService = authenticationService;
            _applicationInfoProvider = applicationInfoProvider;
            _eventAggregator = eventAggregator;

            // The subscription takes an Action, so the publisher does not await the async lambda.
            _logoutCompletedEvent = _eventAggregator.GetEvent<LogoutCompletedEvent>().Subscribe(async () => await OnLogoutCompletedAsync());

            _ixroNorClient = ixroNorClient;
        }

        private string _username = "";
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        private string _password = "";
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private bool _isPasswordVisible = false;
        public bool IsPasswordVisible
        {
            get => _isPasswordVisible;
            set
            {
                _isPasswordVisible = value;
                OnPropertyChanged(nameof(IsPasswordVisible));
            }
        }

        private bool _isIxroNorAuth = false;
        public bool IsIxroNorAuth
        {
            get => _isIxroNorAuth;
            set
            {
                _isIxroNorAuth = value;
                // Both titles follow the mode flag, so switching through this setter always
                // updates the labels. The fields start with the Azure values to match the false
                // default.
                SwitchTitle = _isIxroNorAuth ? "Switch to Azure Authorization" : "Switch to IxroNor Authorization";
                AuthTitle = _isIxroNorAuth ? "IxroNor Authorization" : "Azure Authorization";
                OnPropertyChanged(nameof(IsIxroNorAuth));
            }
        }

        private string _switchTitle = "Switch to IxroNor Authorization";
        public string SwitchTitle
        {
            get => _switchTitle;
            set
            {
                _switchTitle = value;
                OnPropertyChanged(nameof(SwitchTitle));
            }
        }

        private string _authTitle = "Azure Authorization";
        public string AuthTitle
        {
            get => _authTitle;
            set
            {
                _authTitle = value;
                OnPropertyChanged(nameof(AuthTitle));
            }
        }

        /// <summary>
        /// Maps the flag to the enum; for example, IsIxroNorAuth false gives AppAuthMode.Azure.
        /// </summary>
        public AppAuthMode AuthMode => IsIxroNorAuth ? AppAuthMode.IxroNor : AppAuthMode.Azure;

        private bool _isResetPasswordMode = false;
        public bool IsResetPasswordMode
        {
            get => _isResetPasswordMode;
            set
            {
                _isResetPasswordMode = value;
                OnPropertyChanged(nameof(IsResetPasswordMode));
            }
        }

        private string _resetStatusMessage = "";
        public string ResetStatusMessage
        {
            get => _resetStatusMessage;
            set
            {
                _resetStatusMessage = value;
                OnPropertyChanged(nameof(ResetStatusMessage));
            }
        }

        private bool _isResetSuccess = false;
        public bool IsResetSuccess
        {
            get => _isResetSuccess;
            set
            {
                _isResetSuccess = value;
                OnPropertyChanged(nameof(IsResetSuccess));
            }
        }

        /// <summary>
        /// True only when the provider reports the IxroNor call-center type. OnLogoutCompletedAsync
        /// raises its change after refreshing that type.
        /// </summary>
        public bool IsIxroNorAuthAvailable => _applicationInfoProvider.CallCenterType == CCType.IxroNor;

        public ICommand Login => new ErrorHandlingDelegateCommand<object>(async (parameter) =>
        {
            // WPF's PasswordBox.Password cannot be data-bound, so while the password is hidden the
            // typed value lives only in the box and is copied into Password here. When the
            // password is visible, Password is used as it stands.
            if (!IsPasswordVisible)
            {
                if (parameter is PasswordBox passwordBox)
                    Password = passwordBox.Password;
            }

            // The service receives this view model itself, so the Password copied above is current
            // when it is called.
            await _authenticationService.SignIn(this);
        });

        public ICommand TogglePasswordVisibilityCommand => new ErrorHandlingDelegateCommand<PasswordBox>(passwordBox =>
        {
            // Copies between the box and Password according to the current flag. When it is true
            // the box's text is taken into Password, and when false Password is written into the
            // box, so both hold the same value.
            if (IsPasswordVisible)
            {
                Password = passwordBox.Password;
            }
            else
            {
                passwordBox.Password = Password;
            }
        });

        public ICommand SwitchAuthModeCommand => new ErrorHandlingDelegateCommand(() =>
        {
            IsIxroNorAuth = !IsIxroNorAuth;
        });

        private async Task OnLogoutCompletedAsync()
        {
            // The call-center type is refreshed first because IsIxroNorAuthAvailable reads it. The
            // notification that follows lets bindings pick up the new value.
            await _applicationInfoProvider.UpdateCallCenterTypeAsync();

            OnPropertyChanged(nameof(IsIxroNorAuthAvailable));

            Username = string.Empty;
            Password = string.Empty;

            // IxroNor mode survives only if it is still available; for example, available false
            // and mode true gives false. The setter also resets both titles.
            IsIxroNorAuth = IsIxroNorAuthAvailable && IsIxroNorAuth;
        }

        public ICommand ShowResetPasswordCommand => new ErrorHandlingDelegateCommand(() =>
        {
            IsResetPasswordMode = true;
            ResetStatusMessage = "";
            IsResetSuccess = false;
            // Opening and cancelling the form clear the same three status fields, so a previous
            // result is not shown.
            ErrorMessage = null;
        });

        public ICommand CancelResetPasswordCommand => new ErrorHandlingDelegateCommand(() =>
        {
            IsResetPasswordMode = false;
            ResetStatusMessage = "";
            IsResetSuccess = false;
            ErrorMessage = null;
        });

        public ICommand ResetPasswordCommand => new ErrorHandlingDelegateCommand<object>(async (parameter) =>
        {
            // A blank username stops the request before any status is cleared.
            if (string.IsNullOrWhiteSpace(Username))
            {
                ErrorMessage = "Please enter your username.";
                return;
            }

            ErrorMessage = null;
            ResetStatusMessage = "";
            IsResetSuccess = false;

            // The client returns only a boolean, so the failure text is fixed and carries no
            // detail.
            var success = await _ixroNorClient.RequestIxroNorSipPasswordResetAsync(Username);

            if (success)
            {
                IsResetSuccess = true;
                ResetStatusMessage = "A password reset email has been sent. Please check your inbox.";
            }
            else
            {
                ErrorMessage = "Failed to request password reset.";
            }
        });
    }
}
