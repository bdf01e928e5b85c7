/*
 * Defines three enumerations for a DVR SDK wrapper: which video stream to request, how to connect
 * to a device, and the result codes of SDK operations. None of them set flag attributes, so each
 * value stands alone and is not combined with others.
 */
using NetSDKCS;
using System.Diagnostics.CodeAnalysis;
using Jalvorix.IxroNor.DvrSdk;

namespace Jalvorix.IxroNor.DvrSdk
{
    /// <summary>
    /// Members take implicit values in order, so MainStream is 0 and FourthStream is 3; reordering
    /// them changes those numbers.
    /// </summary>
    public enum StreamType
    {
        MainStream,//주码流类型
        SubStream,//辅码流1类型
        ThirdStream,//辅码流2类型
        FourthStream//辅码流3类型
    }
    /// <summary>
    /// 连接方式
    /// </summary>
    public enum ConnectType
    {
        /// <summary>
        /// 连接
        /// </summary>
        Tcp,
        /// <summary>
        /// 透传
        /// </summary>
        Nat,

        /// <summary>
        /// With no explicit value, Nat20 follows Nat and equals 2.
        /// </summary>
        Nat20
    }

    /// <summary>
    /// Values count up from SUCCESS at 0, one per member in declaration order; OVER_MAXLINK, for
    /// example, is 5. Inserting or moving a member shifts every value after it.
    /// </summary>
    public enum NetSdkError
    {
        /// <summary>
        /// 无错误
        /// </summary>
        SUCCESS,

        PASSWORD_ERROR,
        NOENOUGH_AUTH,
        NOINIT,
        CHANNEL_ERROR,

        /// <summary>
        /// The tcp connection is full
        /// </summary>
        OVER_MAXLINK,

        LOGIN_REFUSED,
        VERSION_NOMATCH,

        /// <summary>
        /// Failed to connect to network
        /// </summary>
        NETWORK_FAIL_CONNECT,
        NETWORK_NOT_CONNECT,

        /// <summary>
        /// faile to sent data,network error
        /// </summary>
        NETWORK_SEND_ERROR,
        NETWORK_RECV_ERROR,

        /// <summary>
        /// connect timeout
        /// </summary>
        NETWORK_RECV_TIMEOUT,
        NETWORK_ERRORDATA,
        ORDER_ERROR,
        OPER_BY_OTHER,
        OPER_NOPERMIT,
        COMMAND_TIMEOUT,
        ERROR_SERIALPORT,
        ERROR_ALARMPORT,
        PARAMETER_ERROR,
        CHAN_EXCEPTION,
        NODISK,
        ERROR_DISKNUM,

        /// <summary>
        /// disk is full
        /// </summary>
        DISK_FULL,

        DISK_ERROR,
        NOSUPPORT,
        BUSY,
        MODIFY_FAIL,
        PASSWORD_FORMAT_ERROR,
        DISK_FORMATING,
        DVR_NORESOURCE,
        DVR_OPRATE_FAILED,
        OPEN_HOSTSOUND_FAIL,
        DVR_VOICEOPENED,
        TIME_INPUTERROR,
        NOSPECFILE,
        CREATEFILE_ERROR,
        FILEOPENFAIL,
        OPERNOTFINISH,
        GETPLAYTIMEFAIL,
        PLAYFAIL,
        FILEFORMAT_ERROR,
        DIR_ERROR,
        ALLOC_RESOURCE_ERROR,
        AUDIO_MODE_ERROR,
        NOENOUGH_BUF,
        CREATESOCKET_ERROR,
        SETSOCKET_ERROR,
        MAX_NUM,
        USERNOTEXIST,
        WRITEFLASHERROR,
        UPGRADEFAIL,
        CARDHAVEINIT,
        PLAYERFAILED,
        MAX_USERNUM,
        GETLOCALIPANDMACFAIL,
        NOENCODEING,
        IPMISMATCH,
        MACMISMATCH,
        UPGRADELANGMISMATCH,
        MAX_PLAYERPORT,
        NOSPACEBACKUP,
        NODEVICEBACKUP,
        PICTURE_BITS_ERROR,
        PICTURE_DIMENSION_ERROR,
        PICTURE_SIZ_ERROR,
        LOADPLAYERSDKFAILED,
        LOADPLAYERSDKPROC_ERROR,
        LOADDSSDKFAILED,
        LOADDSSDKPROC_ERROR,
        DSSDK_ERROR,
        VOICEMONOPOLIZE,
        JOINMULTICASTFAILED,
        CREATEDIR_ERROR,
        BINDSOCKET_ERROR,
        SOCKETCLOSE_ERROR,
        USERID_ISUSING,
        PROGRAM_EXCEPTION,
        WRITEFILE_FAILED,
        FORMAT_READONLY,
        WITHSAMEUSERNAME,
        DEVICETYPE_ERROR,
        LANGUAGE_ERROR,
        PARAVERSION_ERROR,
        /// <summary>
        /// FILE_SUCCESS is 85 by that count. A check that compares only against SUCCESS (0) treats
        /// it as a failure.
        /// </summary>
        FILE_SUCCESS,
        FILE_NOFIND,
        NOMOREFILE,
        FILE_EXCEPTION,
        TRY_LATER,
        DEVICE_OFFLINE,
        CREATEJPEGSTREAM_FAIL,
        USER_ERROR_NO_USER,
        USER_ERROR_USER_OR_PASSWORD_IS_NULL,
        USER_ERROR_ALREDAY_LOGIN,
        USER_ERROR_SYSTEM_BUSY,

        /// <summary>
        /// device does not support
        /// </summary>
        DEVICE_NOT_SUPPROT,
        USER_ERROR_SYSTEM_NO_READY,
        CHANNEL_OFFLINE,
        GETREADYINFO_FAIL,
        NORESOURCE,
        DEVICE_QUERYSYSTEMCAPS_FAIL,
        INBUFFER_TOSMALL,
        /// <summary>
        /// The implicit count already reaches 102 at INBUFFER_TOSMALL, so the explicit 103 and 104
        /// continue it. Adding a member above this point would give a name the value 103 as well,
        /// since C# allows two members to share a value.
        /// </summary>
        NO_PASSWORD_STRENGTH = 103,
        FILE_NOT_MATCH_PRODUCT = 104
    }
}
