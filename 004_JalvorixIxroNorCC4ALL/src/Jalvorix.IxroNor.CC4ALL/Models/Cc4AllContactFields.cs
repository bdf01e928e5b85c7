namespace Jalvorix.IxroNor.CC4All.Models
{
    /// <summary>
    ///     Extra fields of a <see cref="Cc4AllContact"/>; none of them is read.
    /// </summary>
    public class Cc4AllContactFields
    {
    }
}
