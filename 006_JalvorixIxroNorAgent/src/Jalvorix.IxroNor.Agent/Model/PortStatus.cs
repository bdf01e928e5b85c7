/*
 * Lists port statuses whose serialized names match the member names exactly, because each
 * EnumMember value comes from nameof.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum PortStatus
{
    /// <summary>
    /// Because nameof supplies the value, renaming a member also changes the string that is written
    /// and expected on the wire.
    /// </summary>
    [EnumMember(Value = nameof(AVAILABLE))]
    AVAILABLE,
    [EnumMember(Value = nameof(PREPARING))]
    PREPARING,
    [EnumMember(Value = nameof(CHARGING))]
    CHARGING,
    [EnumMember(Value = nameof(SUSPENDED_EV))]
    SUSPENDED_EV,
    [EnumMember(Value = nameof(SUSPENDED_EVSE))]
    SUSPENDED_EVSE,
    [EnumMember(Value = nameof(FINISHING))]
    FINISHING,
    [EnumMember(Value = nameof(RESERVED))]
    RESERVED,
    [EnumMember(Value = nameof(UNAVAILABLE))]
    UNAVAILABLE,
    [EnumMember(Value = nameof(FAULTED))]
    FAULTED,
    [EnumMember(Value = nameof(OFFLINE))]
    OFFLINE
}
