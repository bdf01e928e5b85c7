/*
 * Event describing one entity change: the operation, the entity type name, the entity as an
 * untyped object and a version number.
 */
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class DatabaseChangedEvent : SignalREventBase
{
    public EntityOperations Operation { get; set; }
    public string Type { get; set; }
    /// <summary>
    /// Untyped; within this type, the Type string is the only hint of its shape.
    /// </summary>
    public object Entity { get; set; }
    public long Version { get; set; }
}
