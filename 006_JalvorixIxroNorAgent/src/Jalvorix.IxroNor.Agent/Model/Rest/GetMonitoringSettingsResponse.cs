/*
 * Collection response of monitoring settings with no members of its own.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetMonitoringSettingsResponse : CollectionResponse<MonitoringSettings>
{
}
