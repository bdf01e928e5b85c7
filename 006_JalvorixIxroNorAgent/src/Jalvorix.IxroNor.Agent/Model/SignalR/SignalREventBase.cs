/*
 * Abstract base for real-time events; the only shared field is an optional sender id.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public abstract class SignalREventBase
{
    public string? SenderId { get; set; }
}
