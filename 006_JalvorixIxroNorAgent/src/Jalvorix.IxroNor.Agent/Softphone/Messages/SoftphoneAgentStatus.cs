/*
 * Three agent statuses; Available is 0 and so the default.
 */
namespace Jalvorix.IxroNor.Agent.Softphone.Messages;

public enum SoftphoneAgentStatus
{
    Available,
    Busy,
    NotAvailable
}
