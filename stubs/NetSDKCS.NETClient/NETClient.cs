// Stand-in for NetSDKCS (Dahua's device SDK wrapper): NETClient. There is no Dahua SDK nor device here: the SDK
// starts, but a login finds no device, play and stop have nothing to act on, and GetLastError says why.
using System.Runtime.InteropServices;

namespace NetSDKCS;

public enum EM_LOGIN_SPAC_CAP_TYPE
{
    TCP = 0
}

public enum EM_RealPlayType
{
    Realplay = 0
}

public enum EM_REAL_DATA_TYPE
{
    PRIVATE = 0,
    MP4 = 4
}

[StructLayout(LayoutKind.Sequential)]
public struct NET_DEVICEINFO_Ex
{
    public int nChanNum;
}

[StructLayout(LayoutKind.Sequential)]
public struct NET_IN_REALPLAY_BY_DATA_TYPE
{
    public uint dwSize;
    public IntPtr hWnd;
    public EM_RealPlayType rType;
    public fRealDataCallBackEx2 cbRealData;
    public EM_REAL_DATA_TYPE emDataType;
    public int nChannelID;
    public IntPtr szSaveFileName;
}

[StructLayout(LayoutKind.Sequential)]
public struct NET_OUT_REALPLAY_BY_DATA_TYPE
{
    public uint dwSize;
}

public static class NETClient
{
    private const string NoSdk = "NET_NOINIT: the Dahua device SDK is not initialised";
    private const string NoDevice = "NET_NETWORK_ERROR: no Dahua device found at {0}:{1}";
    private const string NoLogin = "NET_INVALID_HANDLE: no device is logged in";

    private static bool _initialised;
    private static string _lastError = string.Empty;

    public static bool Init(fDisConnectCallBack? disConnectCallBack, IntPtr user, object? initParam)
    {
        _initialised = true;
        _lastError = string.Empty;
        return true;
    }

    public static void SetAutoReconnect(fHaveReConnectCallBack? haveReConnectCallBack, IntPtr user)
    {
    }

    public static IntPtr Login(string ip, ushort port, string userName, string password, EM_LOGIN_SPAC_CAP_TYPE specCap,
        IntPtr capParam, ref NET_DEVICEINFO_Ex deviceInfo)
    {
        _lastError = _initialised ? string.Format(NoDevice, ip, port) : NoSdk;
        return IntPtr.Zero;
    }

    public static IntPtr RealPlayByDataType(IntPtr loginId, NET_IN_REALPLAY_BY_DATA_TYPE inParam,
        ref NET_OUT_REALPLAY_BY_DATA_TYPE outParam, int waitTime)
    {
        _lastError = NoLogin;
        return IntPtr.Zero;
    }

    public static bool StopRealPlay(IntPtr realPlayId)
    {
        _lastError = NoLogin;
        return false;
    }

    public static bool Logout(IntPtr loginId)
    {
        _lastError = NoLogin;
        return false;
    }

    public static void Cleanup()
    {
        _initialised = false;
    }

    public static string GetLastError() => _lastError;
}
