/*
 * Holds the WebRTC server config; LoadWebRtcConfigAsync loads it, and StartAsync and Destroy
 * bracket its lifetime.
 */
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IWebRtcConfigProvider
{
    WebRtcServerConfig Config { get; }

    Task LoadWebRtcConfigAsync();

    Task StartAsync();

    void Destroy();
}
