/*
 * Describes a user's link to one queue through its reference, name and role flags. QueueExtendedV2
 * overrides QueueRef and QueueName to read and write Id and Name, so each pair always holds the
 * same value.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public class QueueExtended : IQueueExtended
{
    public virtual string QueueRef { get; set; }
    public virtual string QueueName { get; set; }
    public bool IsAttached { get; set; }
    public bool CanJoin { get; set; }
    public bool IsSupervisor { get; set; }
    public bool IsOperator { get; set; }
}

public class QueueExtendedV2 : QueueExtended
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
    public bool HasParkingRight { get; set; }
    public bool HasAllInteractionVisibilityRight { get; set; }

    /// <summary>
    /// For example, setting QueueRef to "q1" stores "q1" in Id, and reading Id then gives "q1".
    /// </summary>
    public override string QueueRef { get => Id; set => Id = value; }
    public override string QueueName { get => Name; set => Name = value; }
}
