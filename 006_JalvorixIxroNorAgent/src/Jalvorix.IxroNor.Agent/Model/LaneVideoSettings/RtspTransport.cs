/*
 * Selects UDP or TCP as the transport for an RTSP stream.
 */
namespace Jalvorix.IxroNor.Agent.Model.LaneVideoSettings;

public enum RtspTransport
{
	Udp,
	Tcp,
}
