/*
 * Softphone contract: start with call center settings, pass state change messages to ProcessCall,
 * and destroy asynchronously.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Softphone.Messages;

namespace Jalvorix.IxroNor.Agent.Softphone;

public interface ISoftphoneService
{
    Task StartAsync(CallCenterSettings settings);

    void ProcessCall(SoftphoneStateChangedMessage callData);
    
    Task Destroy();
}
