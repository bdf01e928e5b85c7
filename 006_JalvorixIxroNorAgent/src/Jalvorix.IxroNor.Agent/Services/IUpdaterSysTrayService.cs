/*
 * Shows a system tray notification with the given message.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IUpdaterSysTrayService
{
    void ShowTrayNotification(string message);
}
