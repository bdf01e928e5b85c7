namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

//
// Summary:
//     This enumeration defines what is the desire of the caller when joining the waiting
//     queue.
public enum Desire
{
    /// <summary>
    /// Numbering starts at 1, so default(Desire), which is 0, matches no named member.
    /// </summary>
    High = 1,
    Normal = 2,
    Low = 3
}
