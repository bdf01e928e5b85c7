/*
 * Lists connector kinds whose EnumMember values match the member names. They are grouped by
 * family: CHADEMO and CHAOJI, lettered DOMESTIC entries, GBT AC and DC, IEC 60309 and IEC 62196
 * variants, NEMA entries, pantographs, TESLA, and OTHER.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum ConnectorType
{
    [EnumMember(Value = "CHADEMO")]
    CHADEMO,
    [EnumMember(Value = "CHAOJI")]
    CHAOJI,
    /// <summary>
    /// The DOMESTIC series runs from A through O. Inserting a member mid-list shifts the implicit
    /// integer of every later member, which matters wherever values are stored as numbers.
    /// </summary>
    [EnumMember(Value = "DOMESTIC_A")]
    DOMESTIC_A,
    [EnumMember(Value = "DOMESTIC_B")]
    DOMESTIC_B,
    [EnumMember(Value = "DOMESTIC_C")]
    DOMESTIC_C,
    [EnumMember(Value = "DOMESTIC_D")]
    DOMESTIC_D,
    [EnumMember(Value = "DOMESTIC_E")]
    DOMESTIC_E,
    [EnumMember(Value = "DOMESTIC_F")]
    DOMESTIC_F,
    [EnumMember(Value = "DOMESTIC_G")]
    DOMESTIC_G,
    [EnumMember(Value = "DOMESTIC_H")]
    DOMESTIC_H,
    [EnumMember(Value = "DOMESTIC_I")]
    DOMESTIC_I,
    [EnumMember(Value = "DOMESTIC_J")]
    DOMESTIC_J,
    [EnumMember(Value = "DOMESTIC_K")]
    DOMESTIC_K,
    [EnumMember(Value = "DOMESTIC_L")]
    DOMESTIC_L,
    [EnumMember(Value = "DOMESTIC_M")]
    DOMESTIC_M,
    [EnumMember(Value = "DOMESTIC_N")]
    DOMESTIC_N,
    [EnumMember(Value = "DOMESTIC_O")]
    DOMESTIC_O,
    [EnumMember(Value = "GBT_AC")]
    GBT_AC,
    [EnumMember(Value = "GBT_DC")]
    GBT_DC,
    /// <summary>
    /// IEC_60309_2 members differ by SINGLE or THREE and a trailing number, and both are carried
    /// unchanged into the wire string.
    /// </summary>
    [EnumMember(Value = "IEC_60309_2_SINGLE_16")]
    IEC_60309_2_SINGLE_16,
    [EnumMember(Value = "IEC_60309_2_THREE_16")]
    IEC_60309_2_THREE_16,
    [EnumMember(Value = "IEC_60309_2_THREE_32")]
    IEC_60309_2_THREE_32,
    [EnumMember(Value = "IEC_60309_2_THREE_64")]
    IEC_60309_2_THREE_64,
    /// <summary>
    /// IEC_62196 members pair a type code with an optional _COMBO suffix, and each combination is a
    /// separate member.
    /// </summary>
    [EnumMember(Value = "IEC_62196_T1")]
    IEC_62196_T1,
    [EnumMember(Value = "IEC_62196_T1_COMBO")]
    IEC_62196_T1_COMBO,
    [EnumMember(Value = "IEC_62196_T2")]
    IEC_62196_T2,
    [EnumMember(Value = "IEC_62196_T2_COMBO")]
    IEC_62196_T2_COMBO,
    [EnumMember(Value = "IEC_62196_T3A")]
    IEC_62196_T3A,
    [EnumMember(Value = "IEC_62196_T3C")]
    IEC_62196_T3C,
    [EnumMember(Value = "NEMA_5_20")]
    NEMA_5_20,
    [EnumMember(Value = "NEMA_6_30")]
    NEMA_6_30,
    [EnumMember(Value = "NEMA_6_50")]
    NEMA_6_50,
    [EnumMember(Value = "NEMA_10_30")]
    NEMA_10_30,
    [EnumMember(Value = "NEMA_10_50")]
    NEMA_10_50,
    [EnumMember(Value = "NEMA_14_30")]
    NEMA_14_30,
    [EnumMember(Value = "NEMA_14_50")]
    NEMA_14_50,
    [EnumMember(Value = "PANTOGRAPH_BOTTOM_UP")]
    PANTOGRAPH_BOTTOM_UP,
    [EnumMember(Value = "PANTOGRAPH_TOP_DOWN")]
    PANTOGRAPH_TOP_DOWN,
    [EnumMember(Value = "TESLA_R")]
    TESLA_R,
    [EnumMember(Value = "TESLA_S")]
    TESLA_S,
    /// <summary>
    /// OTHER comes last and carries no special value; it is an ordinary member like the rest.
    /// </summary>
    [EnumMember(Value = "OTHER")]
    OTHER
}
