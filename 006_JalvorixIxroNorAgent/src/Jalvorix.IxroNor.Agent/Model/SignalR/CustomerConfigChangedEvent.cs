/*
 * Event carrying a changed customer configuration.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class CustomerConfigChangedEvent : SignalREventBase
{
    public CustomerConfig Config { get; set; }
}
