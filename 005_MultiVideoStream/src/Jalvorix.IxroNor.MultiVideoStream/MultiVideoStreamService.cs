/*
 * Keeps at most one camera window open. Showing cameras first closes any current window, then
 * builds a new one through the window factory on the WPF dispatcher, shows it and starts its
 * video. Closing stops the video, then closes and disposes the window on the dispatcher and clears
 * the reference, so a later show starts clean. DestroyAsync is the shutdown path and only adds
 * logging around that same close.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream;

public class MultiVideoStreamService
{
    private readonly ILogger<MultiVideoStreamService> _logger;
    private readonly IMultiVideoStreamWindowFactory _windowFactory;
    /// <summary>
    /// Null when no window is open; it is set and cleared only inside dispatcher callbacks.
    /// </summary>
    private IMultiVideoStreamWindow _window;

    public MultiVideoStreamService(ILogger<MultiVideoStreamService> logger, IMultiVideoStreamWindowFactory windowFactory)
    {
        _logger = logger;
        _windowFactory = windowFactory;
    }

    public void Start()
    {
        _logger.LogInformation("MultiVideoStream service started.");
    }

    public async ValueTask ShowCameraAsync(List<VideoStreamSettingBase> settings, CoreWebView2Environment webView2Environment)
    {
        if (_window != null)
        {
            await CloseCamerasAsync();
        }

        // Window creation runs on the UI thread because a WPF window must be built on the
        // dispatcher thread that owns it.
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _window = _windowFactory.CreateMultiVideoStreamWindow(settings, webView2Environment);
            return _window;
        });

        if (_window != null)
        {
            _window.ShowWindow();
            await _window.StartCameraAsync();
        }
    }

    public async ValueTask CloseCamerasAsync()
    {
        if (_window != null)
        {
            // The video is stopped with isClosing set before the window is closed, while the
            // window and its view model are still intact.
            await _window.StopCameraAsync(true);
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    _window?.Close();
                }
                catch (InvalidOperationException)
                {
                    // Window may already be closed
                }
                finally
                {
                    _window?.Dispose();
                }

                _window = null;
            });
        }
    }

    public async ValueTask DestroyAsync()
    {
        _logger.LogInformation("Stopping MultiVideoStream service...");
        await CloseCamerasAsync();
        _logger.LogInformation("MultiVideoStream service stopped");
    }
}
