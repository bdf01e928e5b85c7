/*
 * Drives one DVR device through the NETClient SDK. The expected order of calls is Init, Login,
 * Play, then Stop, Logout and Cleanup. The native login and playback handles live in two fields,
 * where IntPtr.Zero means "none", and IsLoggedIn and IsPlaying read those fields. The SDK calls
 * that start or release anything run under _lock, so calls from different threads do not
 * interleave on one instance. Play uses whatever login handle is current when it runs.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using NetSDKCS;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

public class Dahua : IDvrDevice
{
    private readonly DvrVideoStreamSetting _settings;
    private readonly ILogger<IDvrDevice> _logger;
    private readonly ITimeProvider _timeProvider;
    private IntPtr _loginId = IntPtr.Zero;
    private IntPtr _playBackId = IntPtr.Zero;
    /// <summary>
    /// Guards both handles. Play calls Stop while already holding this lock, which works because a
    /// C# lock is reentrant on the same thread.
    /// </summary>
    public object _lock = new object();
    /// <summary>
    /// Holding the callback delegate in a field keeps it from being garbage-collected while this
    /// instance lives, since the same delegate is handed to NETClient.Init.
    /// </summary>
    private fDisConnectCallBack? _disconnect;

    public Dahua(DvrVideoStreamSetting settings, ILogger<IDvrDevice> logger, ITimeProvider timeProvider)
    {
        _settings = settings;
        _logger = logger;
        _timeProvider = timeProvider;
        _disconnect += DisconnectEvent;
    }

    public bool IsLoggedIn => _loginId != IntPtr.Zero;
    public bool IsPlaying => _playBackId != IntPtr.Zero;

    public bool Init()
    {
        _logger.LogInformation("Starting Dahua DVR...");

        lock (_lock)
        {

            // Dahua Lib Init
            bool succeeded =  NETClient.Init(_disconnect, IntPtr.Zero, null);
            // On failure the last SDK error is logged, and auto-reconnect is never set up.
            if (!succeeded)
            {
                _logger.LogWarning("Initialize Dahua DVR system failed, error: {Error}",
                    NETClient.GetLastError());
                return false;
            }
     
            
            // Set reconnect
            NETClient.SetAutoReconnect(null, IntPtr.Zero);
        }

        return true;
    }

    public bool Login()
    {
        lock (_lock)
        {
            // Login structure
            NetSDKCS.NET_DEVICEINFO_Ex deviceInfoEx = new NetSDKCS.NET_DEVICEINFO_Ex();
            _loginId = NETClient.Login(
                _settings.WebIp?.Trim()! /* because of IsValid*/, _settings.Port, 
                _settings.UserName?.Trim()! /* because of IsValid*/, 
                _settings.Password?.Trim()!/* because of IsValid*/, 
                EM_LOGIN_SPAC_CAP_TYPE.TCP,
                IntPtr.Zero, ref deviceInfoEx);
            // A zero handle means login failed. The result is stored either way, so IsLoggedIn
            // reflects it.
            if (IntPtr.Zero != _loginId)
            {
                return true;
            }
        }

        _logger.LogInformation("Dvr login failed, settings: {@Settings}, error: {Error}", _settings, NETClient.GetLastError());
        return false;
    }

    public bool Play(nint windowHandle)
    {
        _logger.LogInformation("Start Dvr video, setting: {@Settings}", _settings);

        lock (_lock)
        {
            // Any running stream is stopped first, so each instance holds at most one playback
            // handle.
            if (_playBackId != IntPtr.Zero)
            {
                Stop();
            }

            
            // nChannelID is Channel minus one, so the default Channel 1 is sent as 0. The data
            // type is MP4 only when saving, matching the .mp4 extension of the file name. The data
            // callback does nothing.
            NET_IN_REALPLAY_BY_DATA_TYPE stuIn = new NET_IN_REALPLAY_BY_DATA_TYPE()
            {
                dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_REALPLAY_BY_DATA_TYPE)), //Structure size
                hWnd = windowHandle,                // Window handle
                rType = EM_RealPlayType.Realplay, // Preview mode
                cbRealData = (_, _, _, _, _, _) => { },       // Callback function
                emDataType = _settings.SaveVideo?EM_REAL_DATA_TYPE.MP4:EM_REAL_DATA_TYPE.PRIVATE,
                nChannelID = _settings.Channel-1
            };
            
            NET_OUT_REALPLAY_BY_DATA_TYPE stuOut = new NET_OUT_REALPLAY_BY_DATA_TYPE()
            {
                dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_REALPLAY_BY_DATA_TYPE))
            };
            
            // save to file
            if (_settings.SaveVideo)
            {
                // Example: LotId 42, Channel 2 and CallId A7 give "42_2_A7_", then the 14-digit
                // timestamp, then ".mp4". A null CallId leaves an empty segment, giving "42_2__".
                string fileName = $"{_settings.LotId}_{_settings.Channel}_{_settings.CallId}_{_timeProvider.Now:yyyyMMddHHmmss}{DvrVideoStreamSetting.Extension}";
                _logger.LogInformation("Video would be saved into {FileName}", fileName);
                // The structure carries the file name as a pointer, so the string is copied into
                // unmanaged ANSI memory.
                stuIn.szSaveFileName  = Marshal.StringToHGlobalAnsi(fileName);
            }
        
            // Preview
            _playBackId = NETClient.RealPlayByDataType(_loginId, stuIn, ref stuOut, 3000);
            // A zero handle means playback did not start, so IsPlaying stays false and the SDK
            // error is logged.
            if (_playBackId != IntPtr.Zero)
            {
                return true;
            }

            _logger.LogError("Failed to start video, settings {@Settings}, error: {Error}", _settings,
                NETClient.GetLastError());
        }

        return false;
    }

    public bool Stop()
    {
        lock (_lock)
        {
            // StopRealPlay is called even when no stream is open. The handle is cleared whatever
            // it returns, so IsPlaying turns false.
            bool succeed = NETClient.StopRealPlay(_playBackId);
            _playBackId = IntPtr.Zero;
            _logger.LogInformation("Stop dvr video {@Settings}", _settings);
            
            return succeed;
        }
    }
   
    public bool Logout()
    {
        lock (_lock)
        {
            if (_loginId == IntPtr.Zero)
            {
                // Since the device has already logged out, this is not a failure case in this processing flow
                return true;
            }

            bool succeed = NETClient.Logout(_loginId);
            // The handle is cleared even when the SDK logout fails, so IsLoggedIn is false
            // afterwards. Only a failure is logged, and that happens after the lock is released.
            _loginId = IntPtr.Zero;
            if (succeed) return succeed;
        }

        _logger.LogWarning("Dvr logout failed, error: {Error}", NETClient.GetLastError());
        return false;
    }
    
    public bool Cleanup()
    {
        lock (_lock)
        {
            // Cleanup resets both handles without calling StopRealPlay or Logout. Callers must
            // stop and log out first, as the view model's CleanupDevice does.
            NETClient.Cleanup();
            _loginId = IntPtr.Zero;
            _playBackId = IntPtr.Zero;
            _disconnect -= DisconnectEvent;
        }
        return true;
    }
    
    //Disconnect callback.
    private void DisconnectEvent(IntPtr loginId, IntPtr ip, int port, IntPtr user)
    {
        // Only logs the event; _loginId keeps its value.
        _logger.LogInformation("DVR system disconnected, login Id {LoginId}", loginId);
    }
}
