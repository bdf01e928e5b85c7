/*
 * Two fallback origins: FromAgent is 0 and FromQueue is 1.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public enum FallbackType
{
    FromAgent,
    FromQueue
}
