using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.MultiVideoStream.Axxon.ViewModel;

/// <summary>
/// View model for the Axxon video control: the camera's live feed URL, from the IxroNor back-end.
/// </summary>
public class AxxonVideoControlViewModel : ViewModelBase
{
    private readonly ILogger<AxxonVideoControlViewModel> _logger;
    private readonly IWpfNotificationsService _notificationsService;
    private readonly CoreWebView2Environment _webViewEnvironment;
    private readonly IAxxonClient _axxonClient;
    private string? _feedUrl;

    public AxxonVideoControlViewModel(ILogger<AxxonVideoControlViewModel> logger,
        IWpfNotificationsService notificationsService, CoreWebView2Environment webViewEnvironment,
        IAxxonClient axxonClient)
    {
        _logger = logger;
        _notificationsService = notificationsService;
        _webViewEnvironment = webViewEnvironment;
        _axxonClient = axxonClient;
    }

    public CoreWebView2Environment WebViewEnvironment => _webViewEnvironment;

    public AxxonVideoStreamSetting? Setting { get; set; }

    public string? FeedUrl
    {
        get => _feedUrl;
        private set
        {
            if (_feedUrl != value)
            {
                _feedUrl = value;
                OnPropertyChanged(nameof(FeedUrl));
            }
        }
    }

    public async Task StartCameraAsync()
    {
        if (Setting is null)
            return;

        try
        {
            FeedUrl = await _axxonClient.GetLiveFeedUrlAsync(Setting.DomainId, Setting.CameraId);
            if (string.IsNullOrWhiteSpace(FeedUrl))
            {
                _logger.LogWarning("No Axxon live feed for domain {DomainId}, camera {CameraId}", Setting.DomainId, Setting.CameraId);
                _notificationsService.ErrorGlobal("Axxon camera video is not available.");
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Getting Axxon live feed failed.");
            _notificationsService.ErrorGlobal("Show camera failed.");
            FeedUrl = null;
        }
    }

    public void StopCamera()
    {
        FeedUrl = null;
    }
}
