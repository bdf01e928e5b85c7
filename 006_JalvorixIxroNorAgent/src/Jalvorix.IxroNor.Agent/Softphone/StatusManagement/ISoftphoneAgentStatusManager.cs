/*
 * A status manager with asynchronous Activate and Deactivate calls.
 */
namespace Jalvorix.IxroNor.Agent.Softphone.StatusManagement;

public interface ISoftphoneAgentStatusManager
{
    Task Activate();

    Task Deactivate();
}
