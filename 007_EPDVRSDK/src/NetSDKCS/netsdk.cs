using System;

namespace NetSDKCS
{
    /// <summary>
    /// 访问方式
    /// </summary>
    public enum PlayBackType
    {
        /// <summary>
        /// The values are pinned explicitly, so reordering the members leaves each number
        /// unchanged, with Play at 0 and Normal at 5.
        /// </summary>
        Play = 0,
        Pause = 1,
        Stop = 2,
        Fast = 3,
        Slow = 4,
        Normal = 5,
    }

    /// <summary>
    /// 断线回调函数原型
    /// </summary>
    public delegate void fDisConnectCallBack(IntPtr lLoginID, IntPtr pchDVRIP, int nDVRPort, IntPtr dwUser);
    /// <summary>
    /// 透传串口数据回调函数原型
    /// </summary>
    public delegate void fTransComCallBack(IntPtr lLoginID, IntPtr lTransComChannel, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser);

    /// <summary>
    /// 音频数据回调函数原型
    /// </summary>
    /// <param name="lTalkHandle">The handle of intercom，the handle returned by ClientDAPStartTalk or ClientDsaStartTalk function</param>
    /// <param name="pDataBuf">Audio data buffer pointer，the content include the head of audio data frame. Please refer to << DAP over TCP protocol >> </param>
    /// <param name="dwBufSize">buffer size，unit：byte</param>
    /// <param name="byAudioFlag">audio locale。the locale of the audio input frame is local(0),remote(0)</param>
    /// <param name="dwUser">User parameter</param>
    public delegate void fAudioDataCallBack(IntPtr lTalkHandle, IntPtr pDataBuf, uint dwBufSize, byte byAudioFlag, IntPtr dwUser);

    /// <summary>
    /// A delegate instance handed to native code as a function pointer must stay referenced from
    /// managed code for as long as it can be called. Otherwise the garbage collector may reclaim
    /// it, and a later callback into it fails.
    /// </summary>
    public delegate int fServiceCallBack(IntPtr lHandle, IntPtr pIp, ushort wPort, int lCommand, IntPtr pParam, uint dwParamLen, IntPtr dwUserData);

    /// <summary>
    /// 下载进度回调函数原型
    /// </summary>
    public delegate void fDownLoadPosCallBack(IntPtr lPlayHandle, uint dwTotalSize, uint dwDownLoadSize, IntPtr dwUser);

    /// <summary>
    /// Both sizes are uint, so compute progress in floating point. For 512 of 1024, integer
    /// division gives 0 but double gives 0.5. A zero dwTotalSize leaves the ratio undefined.
    /// </summary>
    public delegate void fTimeDownLoadPosCallBack(IntPtr lPlayHandle, uint dwTotalSize, uint dwDownLoadSize, int index, NET_RECORDFILE_INFO recordfileinfo, IntPtr dwUser);

    /// <summary>
    /// 重连回调函数原型
    /// </summary>
    public delegate void fHaveReConnectCallBack(IntPtr lLoginID, IntPtr pchDVRIP, int nDVRPort, IntPtr dwUser);

    /// <summary>
    /// 取图回调函数原型
    /// </summary>
    /// <param name="EncodeType">0-Jpeg格式中携带图片信息1-Raw格式</param>
    public delegate void fSnapRevCallBack(IntPtr lLoginID, IntPtr pBuf, uint RevLen, uint EncodeType, uint CmdSerial, IntPtr dwUser);

    /// <summary>
    /// 消息回调函数原型
    /// </summary>
    /// <param name="bAlarmAckFlag">用于报警类型消息，true－需要客户端回复确认；false－设备端不需要客户端确认</param>
    /// <param name="nEventID">报警与心跳携带，被报警分控的值，否则为0</param>
    /// <returns>返回true表示处理成功,否则表示处理失败,对于某些报警数据,如果处理失败会影响设备后续的报警上传,注意处理</returns>
    /// <remarks>
    /// 返回true, SDK会通知设备该报警已经收到
    /// 返回false，SDK会认为报警没有收到，需要设备稍后重传（设备具体的时间没有定，视其具体算法而定）
    /// 
    /// 如果重复发送了报警上来，请注意判断返回值，重复上报的报警就不要接收了
    /// Return true,SDK will notify equipment has received the warning.
    /// Return false, the SDK think the warning is not received need equipment to retransmit later
    /// (the device specific time is not fixed, depending on its particular algorithm)
    /// </remarks>
    public delegate bool fMessCallBackEx(int lCommand, IntPtr lLoginID, IntPtr pBuf, uint dwBufLen, IntPtr pchDVRIP, int nDVRPort, bool bAlarmAckFlag, int nEventID, IntPtr dwUser);
    public delegate void fSearchDevicesCB(IntPtr pDevNetInfo, IntPtr pUserData);
    public delegate void fVideoStatSumCallBack(IntPtr lAttachHandle, IntPtr pBuf, uint dwBufLen, IntPtr dwUser);
    /// <summary>
    /// 实时数据回调
    /// </summary>
    /// <param name="lRealHandle">The realplay handle returned by real-time monitor function.</param>
    public delegate int fDataCallBack(IntPtr lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser);
    /// <summary>
    /// 实时数据回调
    /// </summary>
    /// <param name="lRealHandle">The realplay handle returned by real-time monitor function.</param>
    public delegate void fRealDataCallBackEx(IntPtr lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, int param, IntPtr dwUser);
    /// <summary>
    /// Differs from fRealDataCallBackEx only in taking param as a pointer-sized IntPtr instead of a
    /// 32-bit int.
    /// </summary>
    public delegate void fRealDataCallBackEx2(IntPtr lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr param, IntPtr dwUser);
    public delegate void fRealPlayDisConnectCallBack(IntPtr lRealHandle, EM_REALPLAY_DISCONNECT_EVENT_TYPE dwEventType, IntPtr param, IntPtr dwUser);
    /// <summary>
    /// nint and IntPtr share one runtime type, so using nint here does not change the native
    /// signature.
    /// </summary>
    public delegate int fAnalyzerDataCallBack(nint lAnalyzerHandle, uint dwEventType, IntPtr pEventInfo, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser, int nSequence, IntPtr reserved);
    /// <summary>
    /// Retransmission register event callback
    /// </summary>
    public delegate int fVtEventCallBack(nint instId, nint ulRegisterId, nint ulSessionId, int nEvent, nint pDataBuf, uint dwBufSize, nint dwUser);
    public delegate void fFaceFindStateCallBack(IntPtr lLoginID, IntPtr lAttachHandle, IntPtr pstStates, int nStateNum, uint dwUser);
    public delegate void fCameraStateCallBack(IntPtr lLoginID, IntPtr lAttachHandle, IntPtr pBuf, int nBufLen, IntPtr dwUser);
    /// <summary>
    /// nSendSize and nTotalSize are int, so the same integer-division rule applies, and a zero
    /// nTotalSize must be checked before dividing.
    /// </summary>
    public delegate void fTransFileCallBack(IntPtr lHandle, int nTransType, int nState, int nSendSize, int nTotalSize, IntPtr dwUser);

    /// <summary>
    /// 温度报警回调函数
    /// </summary>
    public delegate void fSCADAAlarmAttachInfoCallBack(IntPtr lAttachHandle, IntPtr pInfo, int nBufLen, IntPtr dwUser);
    /// <summary>
    /// 温度回调函数
    /// </summary>
    public delegate void fSCADAAttachInfoCallBack(IntPtr lLoginID, IntPtr lAttachHandle, IntPtr pInfo, int nBufLen, IntPtr dwUser);

    /// <summary>
    /// 测温回调函数
    /// </summary>
    public delegate void fRadiometryAttachCB(IntPtr lAttachHandle, IntPtr pBuf, int nBufLen, IntPtr dwUser);

    /// <summary>
    /// Unlike the other buffer callbacks, no length arrives with pBuf, so how much may be read has
    /// to come from the type it points to.
    /// </summary>
    public delegate void fAttachMotionDataCB(IntPtr lAttachHandle, IntPtr pBuf, IntPtr dwUser);
}
