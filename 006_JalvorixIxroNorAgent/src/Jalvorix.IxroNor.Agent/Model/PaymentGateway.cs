/*
 * Lists payment gateways serialized by EnumMember strings equal to the member names; the first
 * member is the default value, zero.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum PaymentGateway
{
    [EnumMember(Value = "STRIPE")]
    STRIPE,
    [EnumMember(Value = "TAPPAY")]
    TAPPAY,
    [EnumMember(Value = "PAYME")]
    PAYME,
    [EnumMember(Value = "TILL")]
    TILL,
    [EnumMember(Value = "PTE2C2P")]
    PTE2C2P,
    [EnumMember(Value = "WORLDNET")]
    WORLDNET,
    [EnumMember(Value = "OTHER")]
    OTHER
}
