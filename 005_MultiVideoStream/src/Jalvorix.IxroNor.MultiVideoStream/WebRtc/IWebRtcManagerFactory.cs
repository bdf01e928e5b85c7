using Microsoft.Extensions.Logging;
using Prism.Events;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

public interface IWebRtcManagerFactory
{
    IWebRtcManager CreateWebRtcManager(IEventAggregator eventAggregator, ILogger<Services.WebRtcManager> logger);
}
