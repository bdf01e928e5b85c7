/*
 * Fetches reservations for a location id and time window, returned as nullable event arguments.
 */
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IOcraClient
{
    Task<RefreshOcraReservationsEventArgs?> GetOcraReservationsAsync(string ocraLocationId, DateTime start, DateTime end);
}
