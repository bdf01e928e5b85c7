using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for BrowserUserControl.xaml: a WebView2 (or its composition variant) showing the
///     view-model's Source, answering basic-auth requests with its UserName and Password.
/// </summary>
public partial class BrowserUserControl : UserControl, IBrowserUserControl
{
    private readonly ICallService _callService;
    private readonly ILogger<BrowserUserControl> _logger;
    private readonly IWpfNotificationsService _wpfNotifications;
    private readonly IWebView2 _webView;

    public BrowserUserControl(ICallService callService, ILogger<BrowserUserControl> logger,
        IWpfNotificationsService wpfNotifications, bool useCompositionControl)
    {
        _callService = callService;
        _logger = logger;
        _wpfNotifications = wpfNotifications;

        InitializeComponent();

        _webView = useCompositionControl ? new WebView2CompositionControl() : new WebView2();
        BrowserHost.Children.Add((UIElement)_webView);
        _webView.CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
        DataContextChanged += (_, _) => Navigate();
    }

    private void Navigate()
    {
        if (DataContext is BrowserUserControlViewModel viewModel && Uri.TryCreate(viewModel.Source, UriKind.Absolute, out var uri))
        {
            _webView.Source = uri;
        }
    }

    private void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        if (!e.IsSuccess)
        {
            _logger.LogError(e.InitializationException, "The browser could not start");
            return;
        }

        _webView.CoreWebView2.BasicAuthenticationRequested += (_, args) =>
        {
            if (DataContext is BrowserUserControlViewModel { UserName: not null } viewModel)
            {
                args.Response.UserName = viewModel.UserName;
                args.Response.Password = viewModel.Password;
            }
        };
    }

    public void Dispose()
    {
        _webView.CoreWebView2InitializationCompleted -= OnCoreWebView2InitializationCompleted;
        _webView.Dispose();
    }
}
