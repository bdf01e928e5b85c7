/*
 * Lists the kinds of lane video source; None is first, so it is the default value 0.
 */
namespace Jalvorix.IxroNor.Agent.Model.LaneVideoSettings;

public enum StreamSourceType
{
	None,
	Dvr,
	Rtsp,
	Axxon
}
