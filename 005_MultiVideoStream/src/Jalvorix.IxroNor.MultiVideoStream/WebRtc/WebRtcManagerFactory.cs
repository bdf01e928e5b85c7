using Microsoft.Extensions.Logging;
using Prism.Events;

namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

public class WebRtcManagerFactory : IWebRtcManagerFactory
{
    public IWebRtcManager CreateWebRtcManager(IEventAggregator eventAggregator, ILogger<Services.WebRtcManager> logger)
    {
        return new Services.WebRtcManager(eventAggregator, logger);
    }
}
