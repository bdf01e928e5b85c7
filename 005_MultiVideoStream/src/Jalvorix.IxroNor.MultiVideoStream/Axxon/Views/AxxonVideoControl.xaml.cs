using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream.Axxon.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.Axxon.Views;

/// <summary>
/// Interaction logic for AxxonVideoControl.xaml: the camera's live feed in WebView2.
/// </summary>
public partial class AxxonVideoControl : UserControl, IVideoControl, IDisposable
{
    private readonly ILogger<AxxonVideoControl> _logger;
    private AxxonVideoControlViewModel? _viewModel;
    private bool _disposed;

    public AxxonVideoControl(ILogger<AxxonVideoControl> logger, AxxonVideoControlViewModel viewModel)
    {
        _logger = logger;
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    public VideoStreamSettingBase? Settings
    {
        get => _viewModel?.Setting;
        set
        {
            if (_viewModel != null)
                _viewModel.Setting = (AxxonVideoStreamSetting?)value;
        }
    }

    public async Task StartCameraAsync()
    {
        _logger.LogInformation("Start Axxon video");
        try
        {
            await await Dispatcher.InvokeAsync(async () =>
            {
                if (_disposed || _viewModel is null)
                    return;

                await WebView.EnsureCoreWebView2Async(_viewModel.WebViewEnvironment);
                await _viewModel.StartCameraAsync();
                if (!string.IsNullOrWhiteSpace(_viewModel.FeedUrl))
                {
                    WebView.CoreWebView2.Navigate(_viewModel.FeedUrl);
                }
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Starting Axxon stream failed.");
        }
    }

    public async Task StopCameraAsync(bool isClosing)
    {
        _logger.LogInformation("Stop Axxon video");
        try
        {
            await Dispatcher.InvokeAsync(() =>
            {
                _viewModel?.StopCamera();
                WebView?.CoreWebView2?.Navigate("about:blank");
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Stopping Axxon stream failed.");
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _viewModel?.Dispose();
        _viewModel = null;
        BindingOperations.ClearAllBindings(this);
        DataContext = null;
        WebView?.Dispose();
    }
}
