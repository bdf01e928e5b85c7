namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

//
// Summary:
//     This enumeration defines the types of calls.
public enum CallType
{
    /// <summary>
    /// Incoming is 0 and so the default value.
    /// </summary>
    Incoming,
    Outgoing
}
