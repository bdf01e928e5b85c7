/*
 * Resolves a call to a location and shows the location window; the call argument defaults to null.
 */
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.Services;

public interface ILocationService
{
    Task StartAsync();

    void Destroy();

    void ShowWindow(Call call = null);

    Task<ResolvedLocationEventArgs> ResolveLocation(Call call);
}
