/*
 * Abstraction over the current time, so it can be substituted.
 */
namespace Jalvorix.IxroNor.Agent.Utils;

public interface ITimeProvider
{
    public DateTimeOffset Now { get; }
}
