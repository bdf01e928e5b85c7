namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

public enum RtspTransport
{
    Udp,
    Tcp
}
