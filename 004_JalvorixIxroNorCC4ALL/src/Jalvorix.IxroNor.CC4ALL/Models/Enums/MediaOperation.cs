/*
 * Added is 0, Updated 1 and Removed 2; SignalRClientV2 treats only 2 as a removal.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum MediaOperation
{
    Added,
    Updated,
    Removed
}
