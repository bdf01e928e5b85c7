/*
 * Lists payment methods, each serialized as its own member name through EnumMember; CREDIT_CARD
 * comes first and so is the default value, zero.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum PaymentMethod
{
    [EnumMember(Value = "CREDIT_CARD")]
    CREDIT_CARD,
    [EnumMember(Value = "APPLE_PAY")]
    APPLE_PAY,
    [EnumMember(Value = "GOOGLE_PAY")]
    GOOGLE_PAY,
    [EnumMember(Value = "LINE_PAY")]
    LINE_PAY,
    [EnumMember(Value = "DIRECT_PAY")]
    DIRECT_PAY,
    [EnumMember(Value = "MAG_TEK")]
    MAG_TEK,
    [EnumMember(Value = "PAYTER")]
    PAYTER,
    [EnumMember(Value = "CASTLES_TECH")]
    CASTLES_TECH,
    [EnumMember(Value = "PAX")]
    PAX,
    [EnumMember(Value = "ROAMING")]
    ROAMING,
    [EnumMember(Value = "PREPAID")]
    PREPAID,
    /// <summary>
    /// OTHER stays last, so adding a new method before it changes OTHER's integer value but not its
    /// wire string.
    /// </summary>
    [EnumMember(Value = "POST_BILLING")]
    POST_BILLING,
    [EnumMember(Value = "OTHER")]
    OTHER
}
