/*
 * Ticker notifications plus a subscriber list: objects implementing INotificationSubscriber
 * register through Subscribe, receive string notifications through HandleNotification, and leave
 * through Unsubscribe.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface INotificationSubscriber
{
    void HandleNotification(string notification);
}

public interface INotificationsService
{
    ObservableCollection<TickerNotification> Notifications { get; }

    Task StartAsync();

    void Destroy();

    void ResetSelectedLocation();

    void Subscribe(INotificationSubscriber subscriber);

    void Unsubscribe(INotificationSubscriber subscriber);
}
