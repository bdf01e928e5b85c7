/*
 * Holds lanes, lots and location iframe tabs as observable collections, each with an update event
 * that passes that collection; StartAsync and Destroy bracket its lifetime.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface ILocationDataProvider
{
    ObservableCollection<Lane> Lanes { get; }

    ObservableCollection<Lot> Lots { get; }

    ObservableCollection<LocationIFrameTab> LocationsIFrames { get; }

    event EventHandler<ObservableCollection<Lot>> OnLotsUpdated;

    event EventHandler<ObservableCollection<Lane>> OnLanesUpdated;

    event EventHandler<ObservableCollection<LocationIFrameTab>> OnLocationsIFramesUpdated;

    Task StartAsync();

    void Destroy();
}
