/*
 * Holds call center data as observable collections. Four of them (call centers, Parkonect
 * credentials, revenue controls and ticket statuses) have an update event that passes the
 * collection; MonitoringSettings and the region hierarchy map have none. Lookups return the call
 * center nearest a region id and the Parkonect credentials for a call center id.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface ICallCenterService
{
    ObservableCollection<CallCenter> CallCenters { get; }

    ObservableCollection<ParkonectCredential> ParkonectCredentials { get; }

    ObservableCollection<RevenueControl> RevenueControls { get; }

    ObservableCollection<MonitoringSettings> MonitoringSettings { get; }

    ObservableCollection<TicketStatus> TicketStatuses { get; }

    Dictionary<CallCenter, List<RegionHierarchyItem>> CallCentersRegionHierarchy { get; }

    Task StartAsync();

    void Destroy();

    event EventHandler<ObservableCollection<CallCenter>> OnCallCentersUpdated;

    event EventHandler<ObservableCollection<ParkonectCredential>> OnParkonectCredentialsUpdated;

    event EventHandler<ObservableCollection<RevenueControl>> OnRevenueControlsUpdated;

    event EventHandler<ObservableCollection<TicketStatus>> OnTicketStatusesUpdated;

    CallCenter GetNearestCallCenterByRegion(long regionId);

    ParkonectCredential GetCallCenterParkonectCredentials(long callCenterId);

    Task UpdateStatistic();
}
