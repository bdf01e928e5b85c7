/*
 * Backs the tray icon menu: it reopens the main window, restores the softphone window, changes the
 * service URL through a modal dialog, and clears the token cache. A private _isLoggedIn flag gates
 * the softphone command; CallServiceChanged sets it and LogoutEvent clears it. The exit button is
 * disabled while an incident window is open. Changing the URL hides the app windows and checks the
 * new address against the service. It then either saves and announces the address or points the
 * client back at the previous one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Softphone;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class NotifyIconViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly IIxroNorClient _client;
        private readonly IxroNorRegistryHelper _registryHelper;
        private readonly ICallService _callService;
        /// <summary>
        /// Reentrancy guard that stays set for the whole of OnChangeServerUrl, so a second request
        /// while the dialog is open returns at once.
        /// </summary>
        private bool _changingServerUrl;
        private SubscriptionToken _callServiceChangedToken;
        private bool _enableExitButton = true;
        private bool _isLoggedIn;
        /// <summary>
        /// Kept as a single instance, unlike the other commands, so RaiseCanExecuteChanged reaches
        /// the same command the view is bound to.
        /// </summary>
        private readonly ErrorHandlingDelegateCommand _openSoftphoneCommand;

        public bool EnableExitButton
        {
            get => _enableExitButton; 
            set
            {
                _enableExitButton = value;
                OnPropertyChanged(nameof(EnableExitButton));
            }
        }
        /// <summary>
        /// Each read creates a new command whose can-execute check always returns true.
        /// </summary>
        public ICommand ChangeServerUrl => new ErrorHandlingDelegateCommand(OnChangeServerUrl, () => true);

        public ICommand OpenApp => new ErrorHandlingDelegateCommand(OnOpenApp, () => true);

        public ICommand OpenSoftphone => _openSoftphoneCommand;

        public ICommand ClearAppCache => new ErrorHandlingDelegateCommand(OnClearAppCache, () => true);

        /// <summary>
        /// Evaluated on every read; the CallServiceChanged handler re-announces it so bindings read
        /// it again.
        /// </summary>
        public Visibility OpenSoftphoneVisibility => _callService.IsIxroNorSIP() ? Visibility.Visible : Visibility.Collapsed;
        
        public NotifyIconViewModel(IEventAggregator eventAggregator, 
            IDialogService dialogService, 
            IIxroNorClient client, 
            IxroNorRegistryHelper registryHelper,
            ICallService callService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _client = client;
            _registryHelper = registryHelper;
            _callService = callService;
            _openSoftphoneCommand = new ErrorHandlingDelegateCommand(OnOpenSoftphone, () => _isLoggedIn);
            // Marks the agent as logged in and refreshes softphone visibility. The command's
            // can-execute change is raised through the UI dispatcher, so it runs on the UI thread
            // whatever thread published the event.
            _callServiceChangedToken = _eventAggregator.GetEvent<CallServiceChanged>().Subscribe(() =>
            {
                _isLoggedIn = true;
                OnPropertyChanged(nameof(OpenSoftphoneVisibility));
                Application.Current.Dispatcher.Invoke(() => {
                    _openSoftphoneCommand.RaiseCanExecuteChanged();
                });
            });
            
            // Logout only disables the softphone command; softphone visibility is not re-announced
            // here.
            _eventAggregator.GetEvent<LogoutEvent>().Subscribe(() =>
            {
                _isLoggedIn = false;
                Application.Current.Dispatcher.Invoke(() => {
                    _openSoftphoneCommand.RaiseCanExecuteChanged();
                });
            });
            
            _eventAggregator.GetEvent<OpenIncidentWindowEvent>().Subscribe(() => { EnableExitButton = false; });
            _eventAggregator.GetEvent<CloseIncidentWindowEvent>().Subscribe(() => { EnableExitButton = true; });
        }

        /// <summary>
        /// Hides the main and softphone windows while the dialog is open. It remembers whether the
        /// softphone was visible, so the softphone is shown again only if it was visible before.
        /// </summary>
        private void OnChangeServerUrl()
        {
            if (_changingServerUrl)
            {
                return;
            }
            
            _changingServerUrl = true;
            
            Application.Current.MainWindow?.Hide();
            var softphoneWindow = Application.Current.Windows.OfType<SoftphoneWindow>().FirstOrDefault();
            
            var isSoftphoneVisible = softphoneWindow?.IsVisible ?? false;
            
            softphoneWindow?.Hide();
            
            string url = null;
            var dialog = _dialogService.IxroNorUrlDialog;
            var viewModel = (SetupIxroNorUrlViewModel)dialog.DataContext;
            // A null stored URL is shown as empty, and initialUrl keeps that value for the
            // unchanged check and the rollback.
            viewModel.ServiceUrl = _registryHelper.ServiceUrl ?? string.Empty;
            var initialUrl = viewModel.ServiceUrl;
            var urlUpdated = false;
            if (dialog.DataContext is ICloseWindow<Uri> closeable)
            {
                // Runs each time the dialog's view model asks to close. A null URI, or one equal
                // to the starting URL, just hides the dialog. Otherwise the client is pointed at
                // the new URL and probed. If the service answers, url and urlUpdated are set
                // before Hide so the code after ShowDialog sees them; if not, the dialog stays
                // open and shows an error.
                closeable.Close += async uri =>
                {
                    if (uri == null || (Uri.TryCreate(initialUrl, UriKind.Absolute, out var initialUri) && uri.Equals(initialUri)))
                    {
                        dialog.Hide();
                        return;
                    }
                    
                    _client.SetServiceUrl(uri);
                    
                    if (await _client.IsServiceRunning())
                    {
                        url = uri.ToString();
                        urlUpdated = true;
                        dialog.Hide();
                        return;
                    }
                    
                    var vm = (SetupIxroNorUrlViewModel) dialog.DataContext;
                    vm.ErrorMessage = "Service is unavailable";
                    vm.IsError = true;
                };
            }

            // Modal call that returns only after the close handler hides the dialog.
            dialog.ShowDialog();
            
            // On success, the collections cache is cleared, the URL is stored, and
            // IxroNorServiceUrlChangedEvent announces it. Otherwise the client may still point at
            // a URL that failed the probe, so it is set back to the starting URL. If the starting
            // URL was empty or not absolute, no rollback happens.
            if (urlUpdated)
            {
                CacheHelper.ClearCollectionsCache();
                _registryHelper.ServiceUrl = url;
                _eventAggregator.GetEvent<IxroNorServiceUrlChangedEvent>().Publish(new IxroNorServiceUrlChangedEventArgs {ServiceUrl = url});
            }
            else if (Uri.TryCreate(initialUrl, UriKind.Absolute, out var previousUri))
            {
                _client.SetServiceUrl(previousUri);
            }
                
            _changingServerUrl = false;
            
            Application.Current?.MainWindow?.Show();

            if (isSoftphoneVisible)
            {
                softphoneWindow?.Show();
            }
        }

        /// <summary>
        /// A minimized main window is only restored to Normal; Show, Activate and Focus run only
        /// when the window was not minimized.
        /// </summary>
        private void OnOpenApp()
        {
            if (Application.Current.MainWindow != null)
            {
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                else
                {
                    Application.Current.MainWindow.Show();
                    Application.Current.MainWindow.Activate();
                    Application.Current.MainWindow.Focus();
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no softphone window. A hidden window is shown and the method
        /// returns without Activate; a visible window is activated after any restore from
        /// minimized.
        /// </summary>
        private void OnOpenSoftphone()
        {
            var softphoneWindow = Application.Current.Windows.OfType<SoftphoneWindow>().FirstOrDefault();
            if (softphoneWindow != null)
            {
                if (softphoneWindow.WindowState == WindowState.Minimized)
                {
                    softphoneWindow.WindowState = WindowState.Normal;
                }
                    
                if (!softphoneWindow.IsVisible)
                {
                    softphoneWindow.Show();
                    return;
                }

                softphoneWindow.Activate();
            }
        }

        /// <summary>
        /// Clears the token cache synchronously on the calling thread.
        /// </summary>
        private void OnClearAppCache()
        {
            CacheHelper.ClearTokenCache();
        }
    }
}
