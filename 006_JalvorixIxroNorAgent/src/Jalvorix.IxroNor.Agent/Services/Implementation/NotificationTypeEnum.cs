/*
 * Four notification severities from Success to Error; Success is 0 and so the default.
 */
namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public enum NotificationType
{
    Success,
    Info,
    Warning,
    Error
}
