/*
 * Sends a text to a number for a call center id and reports success as a bool.
 */
namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface ISmsClient
{
    Task<bool> SendSmsAsync(string number, string message, long callCenterId);
}
