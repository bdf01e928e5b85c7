/*
 * Scenario, participant and tenant ids for ejecting one participant; the class is internal to this
 * assembly.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;

internal class EjectParticipantDto
{
    public string ScenarioId { get; set; }
    public string ParticipantId { get; set; }
    public string TenantId { get; set; }
}
