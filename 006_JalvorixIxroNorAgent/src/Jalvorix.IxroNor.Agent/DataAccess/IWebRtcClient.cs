/*
 * Fetches WebRTC server settings, which may be null, with optional cancellation.
 */
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IWebRtcClient
{
    Task<WebRtcServerConfig?> GetSettings(CancellationToken token = default);
}
