/*
 * Wraps a native DVR SDK library behind a static C# API so callers can start the SDK, log in to a
 * recorder, show a live channel in a window, stop it, log out and clean up. Each public method
 * forwards to one DllImport entry point and converts C# types to the native ones: enums are cast
 * by numeric value, ports are widened, and channel numbers are shifted to zero-based. The int that
 * Login returns is what StartPlay and Logout take as the user id, and StartPlay's int result is
 * what StopPlay takes. No state is kept in the class, so any order of calls depends on the native
 * library.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Jalvorix.IxroNor.DvrSdk;

[SuppressUnmanagedCodeSecurity]
[ComVisible(false)]
public static class SpecoSdk
{
    
    /// <summary>
    /// The loader looks up this name only when one of the imports is first called, so a missing DLL
    /// fails at that call and not when the class loads.
    /// </summary>
    const string DllName = "DVR_NET_SDK.dll";

    /// <summary>
    /// A bool return with no MarshalAs is marshalled as a 4-byte Win32 BOOL, so any nonzero native
    /// value reads as true.
    /// </summary>
    [DllImport(DllName, EntryPoint = "NET_SDK_Init")]
    static extern bool NET_SDK_Init();
    
    [DllImport(DllName, EntryPoint = "NET_SDK_SetReconnect")]
    private static extern bool NET_SDK_SetReconnect(uint dwInterval = 5000, bool bEnableRecon = true);
    
    [DllImport(DllName, EntryPoint = "NET_SDK_GetLastError")]
    private static extern uint NET_SDK_GetLastError();
    
    [DllImport(DllName, EntryPoint = "NET_SDK_SetNat2Addr")]
    static extern bool NET_SDK_SetNat2Addr(string sServerAddr, ushort wDVRPort);

    /// <summary>
    /// Strings use the default ANSI marshalling, and a null serial number is passed as a null
    /// pointer.
    /// </summary>
    [DllImport(DllName, EntryPoint = "NET_SDK_LoginEx")]
    static extern int NET_SDK_LoginEx(string sDVRIP, uint wDVRPort, string sUserName, string sPassword,
        ref NET_SDK_DEVICEINFO lpDeviceInfo,
        NET_SDK_CONNECT_TYPE eConnectType, string? sDevSN = null);

    [DllImport(DllName, EntryPoint = "NET_SDK_LivePlay")]
    static extern int NET_SDK_LivePlay(int lUserID, ref NET_SDK_CLIENTINFO pClientInfo, LIVE_DATA_CALLBACK fLiveDataCallBack,
        nint pUser);

    [DllImport(DllName, EntryPoint = "NET_SDK_StopLivePlay")]
    static extern bool NET_SDK_StopLivePlay(int lLiveHandle);

    [DllImport(DllName, EntryPoint = "NET_SDK_Logout")]
    static extern bool NET_SDK_Logout(int lUserID);

    [DllImport(DllName, EntryPoint = "NET_SDK_Cleanup")]
    static extern bool NET_SDK_Cleanup();

    // ------------------- Public API (wrappers) -------------------

    public static bool Init() => NET_SDK_Init();
    public static bool SetReconnect(uint interval = 5000, bool enabled = true) => NET_SDK_SetReconnect(interval, enabled);
    /// <summary>
    /// The raw code is cast as a number, so a code with no named NetSdkError member still comes
    /// back with its numeric value.
    /// </summary>
    public static NetSdkError GetLastError() => (NetSdkError)NET_SDK_GetLastError();
    public static bool SetNat2Address(string serverAddress, ushort port) => NET_SDK_SetNat2Addr(serverAddress, port);

    public static int Login(string ipOrDomain, ushort port, string user, string password, ConnectType connectType,
        string serialNumber)
    {
        var deviceInfo = new NET_SDK_DEVICEINFO();
        // The ushort port widens to the native uint parameter. ConnectType maps by underlying
        // value: 0 is TCP, 1 is NAT and 2 is NAT20. The device info the call fills is not
        // returned.
        return NET_SDK_LoginEx(ipOrDomain, port, user, password, ref deviceInfo, (NET_SDK_CONNECT_TYPE)connectType,
            serialNumber);
    }

    public static int StartPlay(int userId, nint hWnd, int channel = 1, StreamType streamType = StreamType.MainStream)
    {
        // The channel is turned from one-based to zero-based: channel 1 becomes lChannel 0 and
        // channel 4 becomes lChannel 3. bNoDecode is set to 0 and the window handle goes in
        // hPlayWnd.
        var clientInfo = new NET_SDK_CLIENTINFO { streamType = (int)streamType, hPlayWnd = hWnd, lChannel = channel - 1, bNoDecode = 0 };

        // The lambda discards every frame, and IntPtr.Zero is passed as the user pointer.
        return NET_SDK_LivePlay(userId, ref clientInfo, (_, _, _, _) => { }, IntPtr.Zero);
    }

    public static bool StopPlay(long playHandler) => NET_SDK_StopLivePlay((int)playHandler);
    public static bool Logout(long userId) => NET_SDK_Logout((int)userId);
    public static bool Cleanup()
    {
        return NET_SDK_Cleanup();
    }

    // ------------------- Structs & Enums -------------------

    private delegate void LIVE_DATA_CALLBACK(int lLiveHandle, NET_SDK_FRAME_INFO frameInfo, nint pBuffer, nint pUser);

    /// <summary>
    /// Only the first value is explicit, so NAT is 1 and NAT20 is 2; these numbers must match
    /// ConnectType's values for the cast in Login.
    /// </summary>
    private enum NET_SDK_CONNECT_TYPE
    {
        NET_SDK_CONNECT_TCP = 0,
        NET_SDK_CONNECT_NAT,
        NET_SDK_CONNECT_NAT20
    }

    /// <summary>
    /// Struct layout is sequential by default, so field order and every SizeConst set the buffer
    /// the native login writes into. Changing one shifts all fields after it. ByValTStr fields are
    /// fixed inline character arrays.
    /// </summary>
    private struct NET_SDK_DEVICEINFO
    {
        public byte localVideoInputNum;
        public byte audioInputNum;
        public byte sensorInputNum;
        public byte sensorOutputNum;
        public uint displayResolutionMask;
        public byte videoOuputNum;
        public byte netVideoOutputNum;
        public byte netVideoInputNum;
        public byte IVSNum;
        public byte presetNumOneCH;
        public byte cruiseNumOneCH;
        public byte presetNumOneCruise;
        public byte trackNumOneCH;
        public byte userNum;
        public byte netClientNum;
        public byte netFirstStreamNum;
        public byte deviceType;
        public byte doblueStream;
        public byte audioStream;
        public byte talkAudio;
        public byte bPasswordCheck;
        public byte defBrightness;
        public byte defContrast;
        public byte defSaturation;
        public byte defHue;
        public ushort videoInputNum;
        public ushort deviceID;
        public uint videoFormat;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U4)]
        public uint[] function;

        public uint deviceIP;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.I1)]
        public byte[] deviceMAC;

        public ushort devicePort;
        public uint buildDate;
        public uint buildTime;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
        public string deviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
        public string firmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string kernelVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
        public string hardwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
        public string MCUVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string firmwareVersionEx;

        public uint softwareVer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szSN;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
        public string deviceProduct;
    }

    /// <summary>
    /// Marshalled by ref in field order. hPlayWnd is pointer-sized, so the struct's size differs
    /// between 32-bit and 64-bit processes.
    /// </summary>
    private struct NET_SDK_CLIENTINFO
    {
        public int lChannel;
        public int streamType;
        public nint hPlayWnd;
        public int bNoDecode;
    }

    /// <summary>
    /// The delegate takes this struct by value, so each callback gets a copy of the frame header,
    /// while the frame bytes arrive through the separate buffer pointer.
    /// </summary>
    private struct NET_SDK_FRAME_INFO
    {
        public uint deviceID;
        public uint channel;
        public uint frameType;
        public uint length;
        public uint keyFrame;
        public uint width;
        public uint height;
        public uint frameIndex;
        public uint frameAttrib;
        public uint streamID;
        public long time;
        public long relativeTime;
    }
}
