using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Softphone.Messages;

namespace Jalvorix.IxroNor.Agent.Softphone;

/// <summary>
/// Hosts the softphone page in WebView2: registers the agent's SIP account with it, hands the call states it
/// posts to the softphone service, and passes hang-up and agent-status requests to it.
/// Closing by the user only hides it; <see cref="ForceClose"/> closes it.
/// </summary>
public partial class SoftphoneWindow : Window
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly SoftphoneViewModel _viewModel;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAuthenticationService _authService;
    private readonly ILogger _logger;
    private readonly SubscriptionToken _hangupToken;
    private readonly SubscriptionToken _statusChangedToken;
    private bool _forceClose;

    public SoftphoneWindow(SoftphoneViewModel viewModel, IEventAggregator eventAggregator, IAuthenticationService authService, ILogger logger)
    {
        _viewModel = viewModel;
        _eventAggregator = eventAggregator;
        _authService = authService;
        _logger = logger;
        DataContext = viewModel;

        InitializeComponent();

        _hangupToken = _eventAggregator.GetEvent<HangupCallEvent>()
            .Subscribe(() => Dispatcher.Invoke(() => PostMessage(new { type = "hangup" })));
        _statusChangedToken = _eventAggregator.GetEvent<SoftphoneAgentStatusChangedEvent>()
            .Subscribe(status => Dispatcher.Invoke(() => PostMessage(new { type = "agentStatus", status = status.ToString() })));
    }

    public async Task InitializeSipAsync(string url, GetCallCenterLiteSipDataResponse sipData)
    {
        await WebView.EnsureCoreWebView2Async(App.WebViewEnvironment);
        WebView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;

        var loaded = new TaskCompletionSource<bool>();
        void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            WebView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
            loaded.TrySetResult(e.IsSuccess);
        }

        WebView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
        WebView.CoreWebView2.Navigate(_viewModel.Source);

        if (!await loaded.Task)
        {
            _logger.LogError("Softphone page {Source} failed to load", _viewModel.Source);
            return;
        }

        PostMessage(new
        {
            type = "register",
            server = url,
            userName = sipData.UserName,
            password = sipData.Password,
            realm = sipData.Realm,
            displayName = _authService.AuthInfo?.DisplayName ?? sipData.UserName
        });
    }

    public void ForceClose()
    {
        _forceClose = true;
        _hangupToken.Dispose();
        _statusChangedToken.Dispose();
        Close();
    }

    private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            var message = JsonSerializer.Deserialize<SoftphoneStateChangedMessage>(e.WebMessageAsJson, JsonOptions);
            if (message != null)
            {
                _viewModel.OnStateChanged(message);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unreadable softphone message {Message}", e.WebMessageAsJson);
        }
    }

    private void PostMessage(object message)
    {
        if (WebView.CoreWebView2 == null)
        {
            return;
        }

        WebView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(message, JsonOptions));
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        if (_forceClose)
        {
            return;
        }

        e.Cancel = true;
        Hide();
    }
}
