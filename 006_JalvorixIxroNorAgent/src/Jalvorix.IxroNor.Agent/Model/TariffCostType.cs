/*
 * Tariff cost kinds whose serialized strings equal their member names through nameof.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum TariffCostType
{
    [EnumMember(Value = nameof(FEE))]
    FEE,
    [EnumMember(Value = nameof(FREE))]
    FREE,
    [EnumMember(Value = nameof(OTHER))]
    OTHER
}
