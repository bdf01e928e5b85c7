/*
 * Named rule set entity with a color and a default flag.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class RuleSet : EntityBase
{
    public string? Name { get; set; }
    public string? Color { get; set; }
    public bool IsNoodoeDefault { get; set; }
}
