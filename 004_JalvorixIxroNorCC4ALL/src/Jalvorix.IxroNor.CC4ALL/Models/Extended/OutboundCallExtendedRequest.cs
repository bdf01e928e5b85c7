/*
 * Collects the values for placing an outbound call. These include the agent and target numbers,
 * tenant ids, queue, callback URI, scenario, and flags for external, application-instance and
 * callback calls.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class OutboundCallExtendedRequest
{
    public string ApplicationInstanceId { get; set; }
    public string ApplicationInstanceName { get; set; }
    public string AgentId { get; set; }
    public string PhoneNumber { get; set; }
    public string OutboundNumber { get; set; }
    public string AgentDisplayName { get; set; }
    public string Target { get; set; }
    public string TenantId { get; set; }
    public string AzureTenantId { get; set; }
    public string CallbackUri { get; set; }
    public string QueueName { get; set; }
    public string QueueId { get; set; }
    public string LoadTestId { get; set; }
    /// <summary>
    /// Call length in whole seconds; it defaults to 0 when unset, and no range is checked here.
    /// </summary>
    public int CallDurationSeconds { get; set; }
    public string ScenarioId { get; set; }
    public bool ExternallyInitiated { get; set; }
    public string CallID { get; set; }
    public string ExternalID { get; set; }
    public bool IsCallToApplicationInstance { get; set; }
    public bool IsCallBackRequest { get; set; }
    public string CallbackCallScenarioId { get; set; }
}
