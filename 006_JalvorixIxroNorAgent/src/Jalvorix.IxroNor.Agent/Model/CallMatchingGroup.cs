/*
 * Named call matching group entity with an optional template string.
 */
namespace Jalvorix.IxroNor.Agent.Model
{
    public class CallMatchingGroup : EntityBase
    {
        public string Name { get; set; }
        public string? Template { get; set; }
    }
}
