/*
 * Call direction, where Incoming is 0 and Outgoing is 1.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum CallType
{
    Incoming,
    Outgoing
}
