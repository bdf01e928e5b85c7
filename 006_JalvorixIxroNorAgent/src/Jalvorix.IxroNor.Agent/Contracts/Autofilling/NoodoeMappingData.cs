namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of a Noodoe EV charging station, its site, port and charging.</summary>
public class NoodoeMappingData
{
    public string? SiteId { get; set; }

    public string? SiteName { get; set; }

    public string? SiteCountry { get; set; }

    public string? SiteState { get; set; }

    public string? SiteAddress { get; set; }

    public string? SiteDescription { get; set; }

    public string? SiteAccessType { get; set; }

    public string? StationID { get; set; }

    public string? StationSerialNumber { get; set; }

    public bool StationMaintenanceMode { get; set; }

    public string? StationPortID { get; set; }

    public string? StationPortStatus { get; set; }

    public double? StationPortAmperage { get; set; }

    public double? StationPortVoltage { get; set; }

    public string? ConnectorType { get; set; }

    public string? ConnectorDescription { get; set; }

    public string? ConnectorPowerType { get; set; }

    public double? ConnectorMaxAmperage { get; set; }

    public double? ConnectorMaxVoltage { get; set; }

    public double? ChargeDuration { get; set; }

    public string? ChargeSessionID { get; set; }

    public string? DriverEmail { get; set; }

    public double? EnergyDelivered { get; set; }

    public double? SessionStartTime { get; set; }

    public double? SessionEndTime { get; set; }

    public double? PlugInTime { get; set; }

    public double? PlugOutTime { get; set; }

    public double? OccupancyStartTime { get; set; }

    public double? OccupancyEndTime { get; set; }

    public string? ContactEmail { get; set; }

    public string? ContactName { get; set; }

    public string? ContactPhone { get; set; }
}
