/*
 * Lists access kinds whose EnumMember values repeat the member names as upper-case wire strings.
 */
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public enum AccessType
{
    [EnumMember(Value = "PUBLIC")]
    PUBLIC,
    [EnumMember(Value = "RESTRICTED")]
    RESTRICTED,
    [EnumMember(Value = "RESIDENTIAL")]
    RESIDENTIAL,
    [EnumMember(Value = "OTHER")]
    OTHER
}
