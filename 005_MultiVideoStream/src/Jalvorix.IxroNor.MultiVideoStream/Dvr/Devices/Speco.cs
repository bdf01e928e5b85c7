/*
 * Drives one DVR device through static SpecoSdk calls, in the same Init, Login, Play, Stop,
 * Logout, Cleanup order as the other IDvrDevice class. The login and playback ids are ints where
 * -1 means "none", so IsLoggedIn and IsPlaying test for non-negative values.
 */
using Jalvorix.IxroNor.DvrSdk;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

public class Speco : IDvrDevice
{
    private readonly DvrVideoStreamSetting _settings;
    private readonly ILogger<IDvrDevice> _logger;
    private int _loginId = -1;
    private int _playbackId = -1;

    public Speco(DvrVideoStreamSetting settings, ILogger<IDvrDevice> logger)
    {
        _settings = settings;
        _logger = logger;
    }

    public bool IsLoggedIn => _loginId >= 0;
    public bool IsPlaying => _playbackId >= 0;

    public bool Init()
    {
        if (!SpecoSdk.Init())
        {
            _logger.LogWarning("Initialize Dahua DVR system failed, error: {Error}",
                SpecoSdk.GetLastError().ToString());
            return false;
        }

        // The reconnect call is given 5000 and true. If it fails, the failure is only logged and
        // Init still reports success.
        if (!SpecoSdk.SetReconnect(5000, true))
        {
            _logger.LogWarning("Set Speco DVR reconnect failed, error {Error}", SpecoSdk.GetLastError().ToString());
        }

        return true;
    }

    public bool Login()
    {
        // A missing ConnectType is written back as Tcp into the shared settings object, so later
        // logins and log entries see Tcp.
        if (_settings.ConnectType == null)
        {
            _logger.LogWarning("Dvr Connect Type is not defined, TCP will be used");
            _settings.ConnectType = ConnectType.Tcp;
        }
        // For Nat, the address and port go to SetNat2Address first. If that fails, the login ends
        // before SpecoSdk.Login is tried.
        if (_settings.ConnectType == ConnectType.Nat && !SpecoSdk.SetNat2Address(_settings.WebIp, _settings.Port))
        {
            _logger.LogWarning("Enable to set NAT2.0 server, error: {Error}", SpecoSdk.GetLastError().ToString());
            return false;
        }

        _loginId = SpecoSdk.Login(_settings.WebIp, _settings.Port, _settings.UserName, _settings.Password,
            _settings.ConnectType!.Value, _settings.SerialNumber);

        // Login counts as successful only when the returned id is not -1 and the SDK's last error
        // is SUCCESS.
        return _loginId != -1 && SpecoSdk.GetLastError() == NetSdkError.SUCCESS;
    }

    public bool Play(IntPtr windowHandle)
    {
        _logger.LogInformation("Start Dvr video, setting: {@Settings}", _settings);
        // Channel is passed unchanged, unlike the other device class, which subtracts one. Success
        // is judged only by the SDK's last error.
        _playbackId = SpecoSdk.StartPlay(_loginId, windowHandle, _settings.Channel, StreamType.MainStream);

        var lastError = SpecoSdk.GetLastError();
        if (lastError == NetSdkError.SUCCESS) return true;

        _logger.LogWarning("Unable to start video: {Error}", lastError.ToString());

        return false;
    }

    public bool Stop()
    {
        var succeed = SpecoSdk.StopPlay(_playbackId);
        // The id is reset to -1 whatever StopPlay returns.
        _playbackId = -1;

        _logger.LogInformation("Stop dvr video {@Settings}", _settings);
        return succeed;
    }

    public bool Logout()
    {
        var succeed = SpecoSdk.Logout(_loginId);
        _loginId = -1;
        return succeed;
    }

    public bool Cleanup()
    {
        // The ids are reset without stopping or logging out, so callers must do both before
        // Cleanup.
        _loginId = -1;
        _playbackId = -1;
        return SpecoSdk.Cleanup();
    }
}
