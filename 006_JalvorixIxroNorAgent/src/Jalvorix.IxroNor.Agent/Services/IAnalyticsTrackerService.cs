/*
 * Analytics contract: typed events with optional data, a login event, and asynchronous disposal.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IAnalyticsTrackerService : IAsyncDisposable
{
	void TrackEvent(AnalyticsEventType type, object? data = null);

	void TrackLoggedInEvent(string userId);
}
