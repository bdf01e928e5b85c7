/*
 * MonitoringSettings holds one optional agent monitoring page value.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class MonitoringSettings : EntityBase
{
    public string? AgentMonitoringPage { get; set; }
}
