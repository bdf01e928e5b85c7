/*
 * Backs the multi-stream window: one main video control shows the selected stream, and the other
 * streams appear as thumbnail previews. The constructor builds a preview item for every setting
 * and picks the primary setting, or else the first one. It creates one video control per stream
 * kind that occurs, then activates the control matching the current setting. Selecting a thumbnail
 * stops the current control, swaps the current setting, reactivates and restarts. Layout values
 * (mode, height, rows, columns, thumbnail size) all derive from the number of settings.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Prism.Events;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.Axxon.ViewModel;
using Jalvorix.IxroNor.MultiVideoStream.Axxon.Views;
using Jalvorix.IxroNor.MultiVideoStream.Dvr;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.ViewModel;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.Views;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp.ViewModel;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp.Views;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc.Views;

namespace Jalvorix.IxroNor.MultiVideoStream.ViewModel;

public class MultiVideoStreamWindowViewModel : ViewModelBase
{
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Its count drives every layout property.
    /// </summary>
    private readonly List<VideoStreamSettingBase> _settings;
    private readonly PreviewItemBuilder _previewBuilder;
    /// <summary>
    /// The stream shown in the main area. Its preview is left out of the visible thumbnails.
    /// </summary>
    private VideoStreamSettingBase? _currentSetting;

    /// <summary>
    /// At most one control per stream kind, shared by all settings of that kind. Only the
    /// `Settings` property is swapped when switching.
    /// </summary>
    private AxxonVideoControl? _axxonVideoControl;
    private RtspVideoControl? _rtspVideoControl;
    private DvrVideoControl? _dvrVideoControl;
    private WebRtcVideoControl? _webRtcVideoControl;

    public ObservableCollection<PreviewItemViewModel> PreviewListVisible { get; set; } = [];
    /// <summary>
    /// Holds every built preview, including the current one. `PreviewListVisible` is this list
    /// minus the current setting's entry.
    /// </summary>
    private List<PreviewItemViewModel> _previewList;

    public MultiVideoStreamWindowViewModel(
        ILoggerFactory loggerFactory,
        List<VideoStreamSettingBase> settings,
        ILogger<MultiVideoStreamWindowViewModel> logger,
        IWpfNotificationsService notificationsService,
        CoreWebView2Environment webView2Environment,
        ITimeProvider timeProvider,
        IAxxonClient axxonClient,
        IDvrDeviceFactory dvrDeviceFactory,
        PreviewItemBuilder previewBuilder,
        IEventAggregator eventAggregator,
        IWebRtcManagerFactory webRtcManagerFactory,
        IOptions<WebRtcSettings> webRtcSettings)
    {
        _loggerFactory = loggerFactory;
        _settings = settings;

        // These getters read only `_settings`, which is already assigned, so the raised values are
        // final.
        OnPropertyChanged(nameof(PreviewViewMode));
        OnPropertyChanged(nameof(WindowHeight));
        OnPropertyChanged(nameof(PreviewRowsCount));
        OnPropertyChanged(nameof(PreviewColsCount));
        OnPropertyChanged(nameof(ThumbnailControlSize));
        _previewBuilder = previewBuilder;
        // `ThumbnailControlSize` needs `_settings`, so this must follow the assignment above.
        // `OfType` drops null results, so settings without a preview get no thumbnail.
        _previewList = _settings
               .Select(s => _previewBuilder.Build(s, ThumbnailControlSize))
               .OfType<PreviewItemViewModel>()
               .Where(s=>s is not null)
               .ToList()!;


        // A setting flagged primary wins. Otherwise the first one is used, and an empty settings
        // list makes `First` throw.
        _currentSetting = _settings.FirstOrDefault( s => s.IsPrimary == true);
        if (_currentSetting == null)
        {
            _currentSetting = _settings.First();
        }

        // A control is constructed only when at least one setting of its kind exists. Otherwise
        // the field stays null and `ActivateVideoControl` leaves no control for that kind.
        if (_settings.Any(s => s is AxxonVideoStreamSetting))
        {
            _axxonVideoControl = new AxxonVideoControl(
                loggerFactory.CreateLogger<AxxonVideoControl>(),
                new AxxonVideoControlViewModel(
                    loggerFactory.CreateLogger<AxxonVideoControlViewModel>(),
                    notificationsService,
                    webView2Environment,
                    axxonClient)
            );
        }

        if (_settings.Any(s => s is DvrVideoStreamSetting))
        {
            _dvrVideoControl = new DvrVideoControl(
                loggerFactory.CreateLogger<DvrVideoControl>(),
                new DvrVideoControlViewModel(
                    loggerFactory.CreateLogger<DvrVideoControlViewModel>(),
                    notificationsService,
                    dvrDeviceFactory)
            );
        }

        if (_settings.Any(s => s is RtspVideoStreamSetting))
        {
            _rtspVideoControl = new RtspVideoControl(
                loggerFactory.CreateLogger<RtspVideoControl>(),
                new RtspVideoControlViewModel(
                    loggerFactory.CreateLogger<RtspVideoControlViewModel>(),
                    notificationsService,
                    timeProvider)
            );
        }

        if (_settings.Any(s => s is WebRtcVideoStreamSetting))
        {
            _webRtcVideoControl = new WebRtcVideoControl(
                loggerFactory.CreateLogger<WebRtcVideoControl>(),
                loggerFactory,
                notificationsService,
                eventAggregator,
                webRtcManagerFactory,
                webRtcSettings);
        }
        
        // Selects the control and fills the thumbnails. The constructor does not start the camera.
        ActivateVideoControl();
    }

    /// <summary>
    /// Every read of this property creates a new command instance.
    /// </summary>
    public ICommand SelectVideoCommand => new DelegateCommand<PreviewItemViewModel>(async (item) =>
    {
        if (item is null)
            return;

        if (CurrentVideoControl is not null)
            await CurrentVideoControl.StopCameraAsync(false);
        // The chosen setting must be set before `ActivateVideoControl`, which picks the control by
        // its type.
        _currentSetting = item.Provider.Setting;
        // Raised before switching so the view can show loading while the new stream starts.
        IsVideoLoading = true;
        ActivateVideoControl();
        if (CurrentVideoControl is not null)
            await CurrentVideoControl.StartCameraAsync();
        IsVideoLoading = false;
    });

    public ICommand CloseCommand => new DelegateCommand<Window>((win) =>
    {
        win.Close();
    });
    
    /// <summary>
    /// Worked mapping by setting count: 0–1 Hidden, 2–3 SingleRowS, 4 SingleRowM, 5 SingleRowL, 6–9
    /// DoubleRow, 10 or more TripleRow. The count includes the stream in the main area.
    /// </summary>
    public ThumbnailsPreviewMode PreviewViewMode
    {
        get
        {
            return _settings.Count switch
            {
                <= 1 => ThumbnailsPreviewMode.Hidden,
                <= 3 => ThumbnailsPreviewMode.SingleRowS,
                <= 9 => _settings.Count switch
                {
                    4 => ThumbnailsPreviewMode.SingleRowM,
                    5 => ThumbnailsPreviewMode.SingleRowL,
                    _ => ThumbnailsPreviewMode.DoubleRow
                },
                _ => ThumbnailsPreviewMode.TripleRow
            };
        }
    }

    private const double base_window_height = 255;
    private const double thumbnails_line_height = 65;

    /// <summary>
    /// Base height plus 65 per thumbnail row. For example, 7 settings give DoubleRow, so 255 + 2 ×
    /// 65 = 385.
    /// </summary>
    public double WindowHeight
    {
        get
        {
            return PreviewViewMode switch
            {
                ThumbnailsPreviewMode.Hidden => base_window_height,
                ThumbnailsPreviewMode.DoubleRow => base_window_height + 2 * thumbnails_line_height,
                ThumbnailsPreviewMode.TripleRow => base_window_height + 3 * thumbnails_line_height,
                _ => base_window_height + 1 * thumbnails_line_height
            };
        }
    }

    public int PreviewRowsCount
    {
        get
        {
            return PreviewViewMode switch
            {
                ThumbnailsPreviewMode.Hidden => 0,
                ThumbnailsPreviewMode.DoubleRow => 2,
                ThumbnailsPreviewMode.TripleRow => 3,
                _ => 1
            };
        }
    }

    /// <summary>
    /// SingleRowL, DoubleRow and TripleRow all fall into the default of 4 columns. For example, 5
    /// settings give 4 thumbnails in one row of 4.
    /// </summary>
    public int PreviewColsCount
    {
        get
        {
            return PreviewViewMode switch
            {
                ThumbnailsPreviewMode.Hidden => 0,
                ThumbnailsPreviewMode.SingleRowS => 2,
                ThumbnailsPreviewMode.SingleRowM => 3,
                _ => 4
            };
        }
    }

    /// <summary>
    /// Smaller thumbnails as more fit in a row. Hidden and the multi-row modes use Small.
    /// </summary>
    public ThumbnailControlSize ThumbnailControlSize
    {
        get
        {
            return PreviewViewMode switch
            {
                ThumbnailsPreviewMode.SingleRowS => ThumbnailControlSize.Large,
                ThumbnailsPreviewMode.SingleRowM => ThumbnailControlSize.Medium,
                ThumbnailsPreviewMode.SingleRowL => ThumbnailControlSize.Small,
                _ => ThumbnailControlSize.Small
            };
        }
    }

    /// <summary>
    /// Type checks run in sequence, so a setting matching none of them leaves `CurrentVideoControl`
    /// unchanged.
    /// </summary>
    private void ActivateVideoControl()
    {
        if (_currentSetting is AxxonVideoStreamSetting)
            CurrentVideoControl = _axxonVideoControl;
        if (_currentSetting is DvrVideoStreamSetting)
            CurrentVideoControl = _dvrVideoControl;
        if (_currentSetting is RtspVideoStreamSetting)
            CurrentVideoControl = _rtspVideoControl;
        if (_currentSetting is WebRtcVideoStreamSetting)
            CurrentVideoControl = _webRtcVideoControl;
        // When no control exists for the current kind, the control's `Settings` and the thumbnails
        // are left untouched.
        if (CurrentVideoControl is null || _currentSetting is null)
            return;
        // Must be set before `StartCameraAsync`, which reads `Settings` to decide what to play.
        CurrentVideoControl.Settings = _currentSetting;
        // Also refreshed here because switching between two settings of the same kind leaves the
        // control unchanged, so the setter's refresh would not run.
        PreviewListVisible.Clear();
        PreviewListVisible.AddRange(_previewList.Where(p => p.Provider.Setting != _currentSetting).ToList());
    }

    private IVideoControl? _currentVideoControl;
    public IVideoControl? CurrentVideoControl
    {
        get
        {
            return _currentVideoControl;
        }
        set
        {
            if (_currentVideoControl != value)
            {
                // A different control means the excluded entry may have changed, so the visible
                // thumbnails are rebuilt.
                _currentVideoControl = value;
                OnPropertyChanged(nameof(CurrentVideoControl));
                PreviewListVisible.Clear();
                PreviewListVisible.AddRange(_previewList.Where(p => p.Provider.Setting != _currentSetting).ToList());
            }
        }
    }

    /// <summary>
    /// True once more than one preview item was built, meaning at least one thumbnail can show
    /// beside the current stream.
    /// </summary>
    public bool ShowPreview => _previewList.Count > 1;

    /// <summary>
    /// Starts true so the view shows loading until the first selection completes.
    /// </summary>
    private bool _isVideoLoading = true;
    public bool IsVideoLoading
    {
        get
        {
            return _isVideoLoading;
        }

        set
        {
            if (_isVideoLoading != value)
            {
                _isVideoLoading = value;
                OnPropertyChanged(nameof(IsVideoLoading));
            }
            
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Order matters: previews are disposed and the list emptied before
            // `CurrentVideoControl` is set to null. The setter then refills `PreviewListVisible`
            // from the empty list, leaving it empty.
            PreviewListVisible.Clear();
            if (_previewList is not null)
            {
                foreach (var preview in _previewList)
                {
                    preview.Dispose();
                }
                _previewList.Clear();
            }
            CurrentVideoControl = null;
            // The Axxon and DVR controls are disposed here. The RTSP and WebRTC references are
            // only cleared.
            _axxonVideoControl?.Dispose();
            _axxonVideoControl = null;
            _rtspVideoControl = null;
            _dvrVideoControl?.Dispose();
            _dvrVideoControl = null;
            _webRtcVideoControl = null;
        }
        base.Dispose(disposing);
    }
}
