/*
 * Holds a code and display name for one integration record, with identity inherited from
 * EntityBase.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class PowerAutomateIntegration : EntityBase
{
	public string Code { get; set; }
	public string Name { get; set; }
}
