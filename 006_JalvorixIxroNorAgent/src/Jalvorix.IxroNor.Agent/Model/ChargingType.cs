/*
 * Lists charging kinds: bare AC and DC first, then power-rated AC and DC variants, then OCPI_CPO
 * and OTHER. Each EnumMember value repeats its member name.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum ChargingType
{
    [EnumMember(Value = "AC")]
    AC,
    [EnumMember(Value = "DC")]
    DC,
    /// <summary>
    /// Power-rated members embed the figure and the kW unit in both the name and the wire string,
    /// so each new rating needs a new member with a matching Value.
    /// </summary>
    [EnumMember(Value = "AC_9_kW")]
    AC_9_kW,
    [EnumMember(Value = "AC_10_kW")]
    AC_10_kW,
    [EnumMember(Value = "AC_11_kW")]
    AC_11_kW,
    [EnumMember(Value = "AC_12_kW")]
    AC_12_kW,
    [EnumMember(Value = "AC_19_kW")]
    AC_19_kW,
    [EnumMember(Value = "AC_22_kW")]
    AC_22_kW,
    [EnumMember(Value = "DC_22_kW")]
    DC_22_kW,
    [EnumMember(Value = "DC_24_kW")]
    DC_24_kW,
    [EnumMember(Value = "DC_25_kW")]
    DC_25_kW,
    [EnumMember(Value = "DC_30_kW")]
    DC_30_kW,
    [EnumMember(Value = "DC_50_kW")]
    DC_50_kW,
    [EnumMember(Value = "DC_60_kW")]
    DC_60_kW,
    [EnumMember(Value = "DC_75_kW")]
    DC_75_kW,
    [EnumMember(Value = "DC_100_kW")]
    DC_100_kW,
    [EnumMember(Value = "DC_120_kW")]
    DC_120_kW,
    [EnumMember(Value = "DC_150_kW")]
    DC_150_kW,
    [EnumMember(Value = "DC_160_kW")]
    DC_160_kW,
    [EnumMember(Value = "DC_175_kW")]
    DC_175_kW,
    [EnumMember(Value = "DC_180_kW")]
    DC_180_kW,
    [EnumMember(Value = "DC_200_kW")]
    DC_200_kW,
    [EnumMember(Value = "DC_350_kW")]
    DC_350_kW,
    [EnumMember(Value = "DC_360_kW")]
    DC_360_kW,
    [EnumMember(Value = "OCPI_CPO")]
    OCPI_CPO,
    /// <summary>
    /// OTHER is declared last, so adding members before it shifts its integer value but not its
    /// wire string.
    /// </summary>
    [EnumMember(Value = "OTHER")]
    OTHER
}
