using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

//
// Summary:
//     This enumeration defines the possible sort directions
public enum SortDirection
{
    /// <summary>
    /// None is 0 and carries no EnumMember string. Only Asc and Desc map to "asc" and "desc".
    /// </summary>
    None = 0,
    [EnumMember(Value = "asc")]
    Asc = 1,
    [EnumMember(Value = "desc")]
    Desc = 2
}
