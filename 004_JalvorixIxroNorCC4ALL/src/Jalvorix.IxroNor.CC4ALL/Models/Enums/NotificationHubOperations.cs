/*
 * Member names are sent as hub method names, for example SubscribeToNotificationHub, so renaming
 * one changes the server call.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum NotificationHubOperations
{
    UpdatedPresenceState,
    SubscribeToNotificationHub,
    UnSubscribeToNotificationHub,
    ContactsChanged,
    NotifySignedInAnotherView
}
