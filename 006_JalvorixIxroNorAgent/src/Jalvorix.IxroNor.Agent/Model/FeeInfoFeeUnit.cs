/*
 * Lists fee units (per minute, per hour, per kWh or flat), each serialized as the upper-case name
 * given in EnumMember.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum FeeInfoFeeUnit
{
    [EnumMember(Value = "PER_MINUTE")]
    PER_MINUTE,
    [EnumMember(Value = "PER_HOUR")]
    PER_HOUR,
    [EnumMember(Value = "PER_KWH")]
    PER_KWH,
    [EnumMember(Value = "FLAT")]
    FLAT
}
