/*
 * Builds a fresh camera window and view model for every request. The view model gets the settings
 * list and WebView2 environment supplied by the caller plus the services injected here. The
 * factory holds no per-window state: each call hands the same service instances to a new view
 * model, and the returned window owns that view model and disposes it when the window is disposed.
 * Calls must come from the UI thread, as the service arranges, because a WPF window is constructed
 * here.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;

namespace Jalvorix.IxroNor.MultiVideoStream;

public class MultiVideoStreamWindowFactory : IMultiVideoStreamWindowFactory
{
    /// <summary>
    /// Used both whole, so the view model can create its own loggers, and to create the typed
    /// loggers for the window and the view model.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    private readonly IWpfNotificationsService _notificationsService;
    private readonly ITimeProvider _timeProvider;
    private readonly IAxxonClient _client;
    private readonly IDvrDeviceFactory _dvrDeviceFactory;
    private readonly PreviewItemBuilder _previewItemBuilder;
    private readonly IEventAggregator _eventAggregator;
    private readonly IWebRtcManagerFactory _webRtcManagerFactory;
    private readonly IOptions<WebRtcSettings> _webRtcSettings;

    public MultiVideoStreamWindowFactory(ILoggerFactory loggerFactory,
        IWpfNotificationsService notificationsService, ITimeProvider timeProvider,
        IAxxonClient client,
        IDvrDeviceFactory dvrDeviceFactory,
        PreviewItemBuilder previewItemBuilder, IEventAggregator eventAggregator,
        IWebRtcManagerFactory webRtcManagerFactory, IOptions<WebRtcSettings> webRtcSettings)
    {
        _loggerFactory = loggerFactory;
        _notificationsService = notificationsService;
        _timeProvider = timeProvider;
        _client = client;
        _dvrDeviceFactory = dvrDeviceFactory;
        _previewItemBuilder = previewItemBuilder;
        _eventAggregator = eventAggregator;
        _webRtcManagerFactory = webRtcManagerFactory;
        _webRtcSettings = webRtcSettings;
    }

    public IMultiVideoStreamWindow CreateMultiVideoStreamWindow(List<VideoStreamSettingBase> settings,
        CoreWebView2Environment webView2Environment)
    {
        return new MultiVideoStreamWindow(
            _loggerFactory.CreateLogger<MultiVideoStreamWindow>(),
            new MultiVideoStreamWindowViewModel(
                _loggerFactory,
                settings,
                _loggerFactory.CreateLogger<MultiVideoStreamWindowViewModel>(),
                _notificationsService,
                webView2Environment,
                _timeProvider,
                _client,
                _dvrDeviceFactory,
                _previewItemBuilder,
                _eventAggregator,
                _webRtcManagerFactory,
                _webRtcSettings));
    }
}
