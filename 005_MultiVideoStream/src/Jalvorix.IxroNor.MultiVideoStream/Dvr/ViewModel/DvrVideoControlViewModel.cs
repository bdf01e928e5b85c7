/*
 * Owns a WinForms PictureBox and at most one IDvrDevice, and plays live DVR video into the picture
 * box's window handle. StartCamera builds a fresh device from Setting through the factory, then
 * runs Init, Login and Play. CleanupDevice undoes this in the order Stop, Logout, Cleanup, and
 * Dispose runs CleanupDevice. Setting must be assigned before StartCamera. Each login first tears
 * down any previous device.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.ViewModel;

public class DvrVideoControlViewModel : ViewModelBase
{
    private readonly ILogger<DvrVideoControlViewModel> _logger;
    private readonly IWpfNotificationsService _notificationsService;
    private DvrVideoStreamSetting? _settings;
    private readonly IDvrDeviceFactory _deviceFactory;
    private IDvrDevice? _currentDevice;
    /// <summary>
    /// Created once in the constructor and released only in Dispose. Its native handle is the
    /// target passed to Play.
    /// </summary>
    private System.Windows.Forms.PictureBox? _pictureBox;

    public DvrVideoControlViewModel(ILogger<DvrVideoControlViewModel> logger,
        IWpfNotificationsService notificationsService, IDvrDeviceFactory deviceFactory)
    {
        _logger = logger;
        _notificationsService = notificationsService;
        _deviceFactory = deviceFactory;

        _pictureBox = new System.Windows.Forms.PictureBox();
    }

    public System.Windows.Forms.PictureBox? PictureBox => _pictureBox;


    public DvrVideoStreamSetting? Setting
    {
        get => _settings;

        set
        {
            _settings = value;
        } 
    }

    /// <summary>
    /// Each read of this property creates a new command. Teardown errors are logged and shown as a
    /// global notification instead of propagating.
    /// </summary>
    public ICommand ResetCommand => new DelegateCommand(() =>
    {
        try
        {
            CleanupDevice();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Reset DVR failed.");
            _notificationsService.ErrorGlobal("Reset DVR failed.");
        }
    });

    /// <summary>
    /// The delegate is async, so Execute returns at the await. StartCamera then runs about 50 ms
    /// later and logs in again from scratch.
    /// </summary>
    public ICommand RefreshCommand => new DelegateCommand(async () =>
    {
        StopCamera();
        await Task.Delay(50);
        StartCamera();
    });


    public void StartCamera()
    {
        try
        {
            if(!Login())
                return;

            if(_currentDevice is null || !_currentDevice.IsLoggedIn)
                return;

            IntPtr handle = IntPtr.Zero;
            // Handle is read through the WPF dispatcher so the access runs on the UI thread.
            // Invoke blocks until that is done.
            Application.Current.Dispatcher.Invoke(() =>
                {
                    handle = PictureBox!.Handle;
                });
                
                // Play the video
            _currentDevice?.Play(handle);
            
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Show camera failed.");
            _notificationsService.ErrorGlobal("Show camera failed.");
        }
    }

    private bool Login()
    {
        // With no Setting assigned, nothing is created and the start is abandoned.
        if (_settings==null)
            return false;
        
        //Only one login is allowed at a time
        if (_currentDevice != null)
        {
            CleanupDevice();
        }


        // The factory returns null for invalid settings or unknown manufacturers. In that case no
        // device is kept.
        _currentDevice = _deviceFactory.CreateDevice(_settings);           
        if (_currentDevice == null) 
            return false;
        
        _currentDevice.Init();  
        return _currentDevice?.Login()??false;
    }

    public void StopCamera()
    {

        // Only a playing device is stopped, and it stays logged in until the next Login replaces
        // it. Otherwise any image on the picture box is disposed and cleared.
        if (_currentDevice != null && _currentDevice.IsPlaying)
        {
            _currentDevice.Stop();
        }
        else
        {
            if (_pictureBox != null)
            {
                _pictureBox.Image?.Dispose();
                _pictureBox.Image = null;
            }
        }
    }

    /// <summary>
    /// The order matters: each device's Cleanup resets its ids without releasing the stream or the
    /// session, so Stop and Logout must run first.
    /// </summary>
    private void CleanupDevice()
    {
        //if device is playing just stop it
        if (_currentDevice != null && _currentDevice.IsPlaying)
        {
            _currentDevice.Stop();                
        }
        _currentDevice?.Logout();
        _currentDevice?.Cleanup();
        _currentDevice = null;
    }

    protected override void Dispose(bool disposing)
    {
        // The device is torn down before the picture box whose handle it plays into is disposed.
        this.CleanupDevice();

        if (_pictureBox != null)
        {
            _pictureBox.Image?.Dispose();
            _pictureBox.Image = null;
            _pictureBox.Dispose();
            _pictureBox = null;
        }

        base.Dispose(disposing);
    }
}
