/*
 * Call-control request fields, all strings: agent, tenant, queue, scenario and call ids, plus a
 * transfer target and secondary agent details.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public class CallControlExtendedRequest
{
    public string AgentRef { get; set; }
    public string TenantId { get; set; }
    public string QueueId { get; set; }
    public string ScenarioId { get; set; }
    public string AzureTenantId { get; set; }
    public string CallId { get; set; }

    public string TransferTarget { get; set; }
    public string SecondaryAgentUpn { get; set; }
    public string SecondaryAgentDisplay { get; set; }
}
