/*
 * Code-behind that exposes the RTSP view model through the IVideoControl contract. The constructor
 * sets the view model as the DataContext, and the camera calls are passed on to it with any
 * exception logged.
 */
using Jalvorix.IxroNor.MultiVideoStream.Rtsp.ViewModel;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Utils;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp.Views;

/// <summary>
/// Interaction logic for RtspVideoControl.xaml
/// </summary>
public partial class RtspVideoControl : UserControl, IVideoControl
{
    private readonly ILogger<RtspVideoControl> _logger;
    private readonly RtspVideoControlViewModel _viewModel;

    public RtspVideoControl(ILogger<RtspVideoControl> logger, RtspVideoControlViewModel viewModel)
    {
        this._logger = logger;
        InitializeComponent();
        _viewModel = viewModel;
        this.DataContext = viewModel;
    }

    public VideoStreamSettingBase Settings
    {
        // Any settings object that is not an RtspVideoStreamSetting causes this cast to throw
        // InvalidCastException.
        set => _viewModel.Setting = (RtspVideoStreamSetting)value;
        get => _viewModel.Setting;
    }

    /// <inheritdoc/>
    public async Task StartCameraAsync()
    {
        _logger.LogInformation("Start Rtsp video");
        try
        {
            // StartCamera is synchronous, so this method finishes before it returns its task.
            _viewModel.StartCamera();
        }
        catch (System.Exception e)
        {
            _logger.LogError(e, "Starting Rtsp stream failed.");
        }
    }

    /// <inheritdoc/>
    public async Task StopCameraAsync(bool isClosing)
    {
        _logger.LogInformation("Stop Rtsp video");
        try
        {
            // isClosing is not passed on, so the view model's default keeps the recording file on
            // every stop.
            await _viewModel.StopCameraAsync();
        }
        catch (System.Exception e)
        {
            _logger.LogError(e, "Stopping Rtsp failed.");
        }
    }
}
