/*
 * Softphone states; NotConnected is 0, so a new value starts unconnected.
 */
namespace Jalvorix.IxroNor.Agent.Softphone.Messages;

public enum SoftphoneState
{
    NotConnected,
    Connecting,
    ConnectionFailed,
    Awaiting,
    IncomingCall,
    InCall,
    Terminated,
    Declined
}
