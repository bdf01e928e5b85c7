/*
 * Two fallback sources with explicit values: FromAgent is 0 and FromQueue is 1.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

public enum FallbackType
{
    FromAgent = 0,
    FromQueue = 1
}
