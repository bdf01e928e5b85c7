/*
 * Reads events for a lot, filtered by an optional lane and time window plus a plate and a count,
 * or fetches the latest events for a lot and optional lane.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IInexClient
{
    Task<GetInexEventsResponse> GetInexEventsAsync(
        long lotId, long? laneId,
        DateTimeOffset? start, DateTimeOffset? end,
        string licensePlateNumber, int count);

    Task<GetInexEventsResponse> GetInexLastEventsAsync(long lotId, long? laneId);
}
