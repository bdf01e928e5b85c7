/*
 * Supplies the current time as UTC, so the offset is always zero.
 */
namespace Jalvorix.IxroNor.Agent.Utils.TimeHelpers;

public class TimeProvider : ITimeProvider
{
    public DateTimeOffset Now => DateTimeOffset.UtcNow;
}
