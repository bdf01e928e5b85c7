/*
 * Transfer outcome flags; ContactNotSupported is an int, unlike the three bool flags.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class TransferResponse
{
    public bool ContactNotFound { get; set; }
    public bool ContactUnavailable { get; set; }
    public bool TransferStarted { get; set; }
    public int ContactNotSupported { get; set; }
}
