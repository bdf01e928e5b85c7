/*
 * Returns time offsets as ints: a global default, one for a time zone, and one for a time zone at
 * a given moment.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface ICallCenterTimeOffsetProvider
{
    int GlobalDefaultTimeOffset { get; }

    int GetTZRelatedTimeOffset(string timeZone, DateTimeOffset dateTimeOffset);

    int GetTZOffset(string timeZone);
}
