/*
 * Notification contract with a plain and a Global variant for each severity: success, info,
 * warning and error.
 */
namespace Jalvorix.IxroNor.Agent.Utils;

public interface IWpfNotificationsService
{
    void Success(string message);
    void SuccessGlobal(string message);
    void Info(string message);
    void InfoGlobal(string message);
    void Warning(string message);
    void WarningGlobal(string message);
    void Error(string message);
    void ErrorGlobal(string message);
}
