/*
 * Holds regions as an observable collection with an update event, plus a separate GlobalRegion.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IRegionService
{
    Region GlobalRegion { get; }

    ObservableCollection<Region> Regions { get; }

    event EventHandler<ObservableCollection<Region>> OnRegionsUpdated;

    Task StartAsync();

    void Destroy();
}
