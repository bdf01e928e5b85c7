/*
 * Plays a WebRTC stream in the main video area. On start it initializes the FFmpeg native
 * libraries once per process (guarded by static state), creates a WebRTC manager and a
 * `WebRtcWindowViewModel`, then binds and initializes the view model on the UI dispatcher.
 * Stopping tears the session down only when the window is closing, so switching streams keeps it
 * alive. Failures on both paths are logged rather than thrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using SIPSorceryMedia.FFmpeg;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc.Views;

/// <summary>
/// Interaction logic for WebRtcVideoControl.xaml
/// </summary>
public partial class WebRtcVideoControl : UserControl, IVideoControl
{
    /// <summary>
    /// Static, so all instances share one lock and one flag, and FFmpeg is set up at most once per
    /// process.
    /// </summary>
    private static readonly object _ffmpegInitLock = new();
    private static bool _isFfmpegInitialized;

    private readonly ILogger<WebRtcVideoControl> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IWpfNotificationsService _notificationsService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IWebRtcManagerFactory _webRtcManagerFactory;
    private readonly WebRtcSettings _settings;
    /// <summary>
    /// Non-null while a session is running. `StartCameraAsync` does nothing in that case.
    /// </summary>
    private WebRtcWindowViewModel? _viewModel;
    /// <summary>
    /// Prevents a second shutdown from running while one is awaiting.
    /// </summary>
    private bool _isStopping;

    public WebRtcVideoControl(
        ILogger<WebRtcVideoControl> logger,
        ILoggerFactory loggerFactory,
        IWpfNotificationsService notificationsService,
        IEventAggregator eventAggregator,
        IWebRtcManagerFactory webRtcManagerFactory,
        IOptions<WebRtcSettings> settings)
    {
        _logger = logger;
        _loggerFactory = loggerFactory;
        _notificationsService = notificationsService;
        _eventAggregator = eventAggregator;
        _webRtcManagerFactory = webRtcManagerFactory;
        _settings = settings.Value;
        
        InitializeComponent();
    }

    /// <inheritdoc />
    public VideoStreamSettingBase? Settings { get; set; }

    /// <inheritdoc />
    public async Task StartCameraAsync()
    {
        // Settings of any other stream kind are ignored.
        if (Settings is not WebRtcVideoStreamSetting webRtcSettings)
            return;

        if (_viewModel is not null)
            return;

        try
        {
            // With no FFmpeg path configured, initialization is skipped but the start continues.
            // The flag stays false, so the next start tries again.
            EnsureFfmpegInitialized();
            
            var webRtcManager = _webRtcManagerFactory.CreateWebRtcManager(
                _eventAggregator, 
                _loggerFactory.CreateLogger<Services.WebRtcManager>());

            _viewModel = new WebRtcWindowViewModel(
                webRtcSettings.ToSessionSettings(),
                _loggerFactory.CreateLogger<WebRtcWindowViewModel>(),
                _notificationsService,
                _eventAggregator,
                webRtcManager);

            // `InvokeAsync` with an async lambda yields an operation wrapping a Task. The first
            // await gets that Task and the second waits for `InitializeAsync` to finish, so its
            // exceptions reach the catch below.
            await await Dispatcher.InvokeAsync(async () =>
            {
                DataContext = _viewModel;
                await _viewModel.InitializeAsync();
                // A failed call state is reported to the user as a notification, not as an
                // exception.
                if (_viewModel.CurrentState == Services.CallState.Failed)
                {
                    _notificationsService.Error("Failed to start video service.");
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Starting WebRTC stream failed.");
        }
    }

    /// <inheritdoc />
    public async Task StopCameraAsync(bool isClosing)
    {
        // Only a closing stop ends the session. `MultiVideoStreamWindowViewModel` passes false
        // when switching streams.
        if (!isClosing)
            return;
        
        if (_isStopping)
            return;
        
        // The `finally` resets the flag even when no view model exists and the method returns
        // early.
        _isStopping = true;
        try
        {
            if (_viewModel is null)
                return;

            // Shut down first, then dispose, then unbind the view.
            await _viewModel.ShutdownAsync();
            await _viewModel.DisposeAsync();
            _viewModel = null;
            DataContext = null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Stopping WebRTC stream failed.");
        }
        finally
        {
            _isStopping = false;
        }
    }

    private void EnsureFfmpegInitialized()
    {
        // Unlocked fast path. The check is repeated inside the lock for two threads that both
        // passed this one.
        if (_isFfmpegInitialized)
            return;

        lock (_ffmpegInitLock)
        {
            if (_isFfmpegInitialized)
                return;

            if (string.IsNullOrWhiteSpace(_settings.FFmpegPath))
            {
                _logger.LogWarning("FFmpeg path is not configured in WebRtcSettings.");
                return;
            }

            FFmpegInit.Initialise(
                FfmpegLogLevelEnum.AV_LOG_VERBOSE, 
                _settings.FFmpegPath, 
                _loggerFactory.CreateLogger<Services.WebRtcManager>());
            // Set only after `Initialise` returns. If it throws, the flag stays false and the
            // exception reaches `StartCameraAsync`'s catch.
            _isFfmpegInitialized = true;
            _logger.LogInformation("FFmpeg initialized for WebRTC from path: {FFmpegPath}", _settings.FFmpegPath);
        }
    }
}
