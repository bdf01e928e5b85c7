/*
 * View model that shows a live RTSP camera feed in a WPF WriteableBitmap and can optionally record
 * it. StartCamera checks the settings, rebuilds the bitmap on the UI thread, creates a recorder if
 * SaveVideo is set, and starts an RtspReader. Each frame from the reader goes first to the
 * recorder and is then copied into the bitmap through the dispatcher. StopCameraAsync stops the
 * reader before it finalizes the recording, so no frame reaches the recorder after RecordAsync
 * begins. The screenshot command writes a PNG of the current bitmap to the desktop.
 */
using Jalvorix.IxroNor.Agent.Utils;
using FFMpegCore.Enums;
using Microsoft.Extensions.Logging;
using DelegateCommand = Prism.Commands.DelegateCommand;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using Application = System.Windows.Application;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp.ViewModel;

/// <summary>
/// View model for RTSP video control.
/// </summary>
public class RtspVideoControlViewModel : ViewModelBase
{
    private const int ImageWidth = 1920;
    private const int ImageHeight = 1080;

    /// <summary>
    /// Image width * image height * 3 (rgb24).
    /// </summary>
    private const int ImageSize = 6220800;

    private bool _isPlaying;
    /// <summary>
    /// This flag is only read and written without locking, so it guards against repeated calls made
    /// on one thread, such as re-entry while StopCameraAsync is awaiting.
    /// </summary>
    private bool _isStoppingCamera; // Prevent simultaneous calls to StopCamera.
    private Int32Rect _dirtyRect;

    private IRtspReader? _rtspReader;
    private IRtspRecorder? _rtspRecorder;

    private readonly ILogger<RtspVideoControlViewModel> _logger;
    private readonly IWpfNotificationsService _notificationsService;

    /// <summary>
    /// The static constructor runs on first use and reads the DPI once from a Graphics object
    /// created for the zero window handle. That DPI is then applied to every bitmap this class
    /// creates.
    /// </summary>
    private static class ScreenInfo
    {
        public static readonly double DpiX;
        public static readonly double DpiY;
        static ScreenInfo()
        {
            using Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            DpiX = graphics.DpiX;
            DpiY = graphics.DpiY;
        }
    }

    private RtspVideoStreamSetting? _settings;
    private ITimeProvider _timeProvider;

    public RtspVideoControlViewModel(
        ILogger<RtspVideoControlViewModel> logger,
        IWpfNotificationsService notificationsService,
        ITimeProvider timeProvider)
    {
        _logger = logger;
        _notificationsService = notificationsService;
        _timeProvider = timeProvider;
    }

    private void OnOutput(object? sender, string message)
    {
        _logger.LogDebug(message);
    }

    /// <summary>
    /// This runs on the reader's background thread. Dispatcher.Invoke is synchronous, so the shared
    /// buffer is copied into the bitmap before the reader reuses it.
    /// </summary>
    private void OnRtspFrameReceived(object? sender, byte[] data)
    {
        _rtspRecorder?.AddFrame(data);

        Application.Current.Dispatcher.Invoke(() =>
        {
            VideoFrame.Lock();
            try
            {
                // Rgb24 at width 1920 has a stride of 5760 bytes, and 5760 is already a multiple
                // of 4, so the rows have no padding and one flat copy of ImageSize bytes fills the
                // bitmap exactly.
                Marshal.Copy(data, 0, VideoFrame.BackBuffer, ImageSize);
                VideoFrame.AddDirtyRect(_dirtyRect);
            }
            finally
            {
                VideoFrame.Unlock();
            }
        });
    }

    private WriteableBitmap _videoFrame;
    /// <summary>
    /// Gets the video frame.
    /// </summary>
    public WriteableBitmap VideoFrame
    {
        get => _videoFrame;
        set
        {
            if (_videoFrame == value)
                return;
            _videoFrame = value;
            RaisePropertyChanged(nameof(VideoFrame));
        }
    }

    /// <summary>
    /// Rtsp settings.
    /// </summary>
    public RtspVideoStreamSetting? Setting
    {
        get => _settings;
        set => _settings = value;
    }

    /// <summary>
    /// Command to refresh the video.
    /// </summary>
    public ICommand RefreshCommand => new DelegateCommand(async () =>
    {
        // Passing false means any recording is still finalized but the resulting file is deleted.
        await StopCameraAsync(false);
        await Task.Delay(500);
        StartCamera();
    });

    /// <summary>
    /// Command to take screenshot.
    /// </summary>
    public ICommand TakeScreenshotCommand => new DelegateCommand(async () =>
    {
        if (_settings == null) return;

        if (VideoFrame != null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string screenshotPath = Path.Combine(desktopPath, $"{_settings.LotName}_{_settings.LaneName}_{DateTimeOffset.Now.ToString("yyyyMMdd_HHmmss")}.png");
                    // A clone is encoded, so frames that arrive during the save do not change the
                    // image being written.
                    SaveLastFrame(CleanPath(screenshotPath), VideoFrame.Clone());
                    _notificationsService.SuccessGlobal("The screenshot has been successfully saved to the Desktop.");
                }
                catch (Exception ex)
                {
                    _notificationsService.ErrorGlobal("Unable to save screenshot: " + ex.Message);
                }
            });
        }
    });

    /// <summary>
    /// Start camera.
    /// </summary>
    public void StartCamera()
    {
        if (_settings == null || _settings.IsValid == false)
        {
            _logger.LogTrace("RTSP video settings are not valid, cannot start camera: {@Settings}", _settings);
            return;
        }

        _logger.LogInformation("Start RTSP video, setting: {@Settings}", _settings);

        // This check comes after the log call, so calling StartCamera while already playing still
        // logs the start message.
        if (_isPlaying)
            return;

        try
        {
            // The bitmap must be created on the UI thread that owns it, and this happens before
            // the reader starts, so the first frame always has a target.
            Application.Current.Dispatcher.Invoke(() => ReinitializeBitmap(ImageWidth, ImageHeight));

            if (_settings.SaveVideo)
            {
                _rtspRecorder = new RtspRecorder(ImageWidth, ImageHeight, "rgb24");
                _rtspRecorder.OnOutput += OnOutput;
            }
            // GetEncodedUri builds the URI with the user name and password escaped and embedded in
            // it.
            _rtspReader = new RtspReader(_settings.GetEncodedUri(), _settings.Transport, ImageWidth, ImageHeight);
            _rtspReader.OnFrameRecieved += OnRtspFrameReceived;
            _rtspReader.OnOutput += OnOutput;
            _rtspReader.Start();

            _isPlaying = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Starting RTSP stream failed.");
        }
    }

    /// <summary>
    /// Stop camera.
    /// </summary>
    public async ValueTask StopCameraAsync(bool isSaveVideo = true)
    {
        if (_settings == null || _isStoppingCamera) // Prevent simultaneous calls and null settings.
            return;

        _isStoppingCamera = true;

        try
        {
            _logger.LogInformation("Stopping RTSP video {@Settings}...", _settings);

            // Stop reader if running
            if (_rtspReader != null)
            {
                // The reader is stopped and unhooked first, so no frame reaches the recorder after
                // RecordAsync starts.
                _rtspReader.Stop();
                _rtspReader.OnFrameRecieved -= OnRtspFrameReceived;
                _rtspReader.OnOutput -= OnOutput;
                _rtspReader.Dispose();
                _rtspReader = null;
            }

            // Stop recorder if exists
            if (_rtspRecorder != null)
            {
                // The name is relative, so the file is written to the process working directory.
                var fileName = $"{_settings.LotId}_1_{_settings.CallId}_{_timeProvider.Now:yyyyMMddHHmmss}.mp4";
                using (var fileStream = File.OpenWrite(fileName))
                {
                    // Save for evidence
                    fileStream.Seek(0, SeekOrigin.Begin);
                    // RecordAsync writes nothing when no chunk files exist, so the file can be
                    // left empty.
                    await _rtspRecorder.RecordAsync(fileStream);
                }

                if (isSaveVideo == false && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                _rtspRecorder.OnOutput -= OnOutput;
                _rtspRecorder.Dispose();
                _rtspRecorder = null;
            }

            _isPlaying = false;

            _logger.LogInformation("RTSP video {@Settings} stopped", _settings);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Stopping RTSP stream failed.");
        }
        finally
        {
            _isStoppingCamera = false;
        }
    }

    private void ReinitializeBitmap(int width, int height)
    {
        _dirtyRect = new Int32Rect(0, 0, width, height);

        // The bitmap uses the same Rgb24 format as the FFmpeg output, so raw frames can be copied
        // in without any conversion.
        VideoFrame = new WriteableBitmap(width, height, ScreenInfo.DpiX, ScreenInfo.DpiY, PixelFormats.Rgb24, null);
        RenderOptions.SetBitmapScalingMode(VideoFrame, BitmapScalingMode.NearestNeighbor);
        VideoFrame.Lock();
        try
        {
            VideoFrame.AddDirtyRect(_dirtyRect);
        }
        finally
        {
            VideoFrame.Unlock();
        }
    }

    private void SaveLastFrame(string filePath, BitmapSource image)
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            using FileStream stream = new FileStream(filePath, FileMode.Create);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);
        }
    }

    private string CleanPath(string path)
    {
        // Each invalid path character becomes an underscore. For example, "a|b" becomes "a_b".
        return string.Join("_", path.Split(Path.GetInvalidPathChars()));
    }
}
