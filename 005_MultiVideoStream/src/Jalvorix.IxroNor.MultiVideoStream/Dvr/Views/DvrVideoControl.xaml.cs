/*
 * WPF user control that hosts the view model's PictureBox in a WinForms host. It forwards start
 * requests to RefreshCommand and stop requests to ResetCommand. ResetCommand logs out and cleans
 * up the device instead of only pausing it, so every start logs in again. Dispose detaches the
 * picture box, disposes the view model, then removes and disposes the host. Repeated Dispose calls
 * do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.Views;

public partial class DvrVideoControl : UserControl, IVideoControl
{
    private readonly ILogger<DvrVideoControl> _logger;

    private DvrVideoControlViewModel? _viewModel;

    private bool _disposed;

    public DvrVideoControl(ILogger<DvrVideoControl> logger, DvrVideoControlViewModel viewModel)
    {
        _logger = logger;

        InitializeComponent();

        _viewModel = viewModel;
        DataContext = viewModel; 
        Host.Child = _viewModel.PictureBox;
    }


    public VideoStreamSettingBase? Settings
    {
        get => _viewModel?.Setting;
        set
        {
            if (_viewModel != null)
                _viewModel.Setting = (DvrVideoStreamSetting?)value;
        }
    }

    public async Task StartCameraAsync()
    {
        _logger.LogInformation("Start Dvr video");

        try
        {
            // This returns once RefreshCommand reaches its delay, before the camera has started.
            _viewModel?.RefreshCommand.Execute(null);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Starting Dvr stream failed.");
        }
    }

    public async Task StopCameraAsync(bool isClosing)
    {
        _logger.LogInformation("Stop Dvr video");

        try
        {
            // The device is fully reset on every stop, whatever isClosing says.
            _viewModel?.ResetCommand.Execute(null);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Stopping Dvr failed.");
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        if (_viewModel == null)
            return;

        if (Host != null)
        {
            // The PictureBox is detached before the view model disposes it, so the host no longer
            // holds a disposed control.
            Host.Child = null;
        }
        
        _viewModel.Dispose();
        _viewModel = null;
        
        BindingOperations.ClearAllBindings(this);
        DataContext = null;

        if (Host != null)
        {
            GridContent.Children.Remove(Host);
            Host.Dispose();
            Host = null;
        }
        
        _disposed = true;
    }
}
