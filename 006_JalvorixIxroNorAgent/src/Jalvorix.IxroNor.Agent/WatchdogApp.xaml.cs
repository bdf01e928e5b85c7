/*
 * Tray app that shows a single fading notification balloon with Message, then shuts itself down
 * about five seconds later. Message has to be set before startup, since the popup reads it only
 * once.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.View.Controls;

namespace Jalvorix.IxroNor.Agent;

/// <summary>
/// Interaction logic for WatchdogApp.xaml
/// </summary>
public partial class WatchdogApp
{
    public string? Message { get; set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        ShowNotification();
    }

    private void ShowNotification()
    {
        using (var tb = new TaskbarIcon())
        {
            var content = new NotificationPopup(new NotificationPopupViewModel() { Message = Message });
            tb.ShowCustomBalloon(content, System.Windows.Controls.Primitives.PopupAnimation.Fade, 5 * 1000);
            // A background task waits the same five seconds as the balloon, then asks the UI
            // dispatcher to run Shutdown, because Shutdown has to run on the application's thread.
            Task.Run(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(5));

                Dispatcher.BeginInvoke(() =>
                {
                    // Any error raised by Shutdown is caught and ignored, so it cannot surface
                    // from the dispatcher callback.
                    try
                    {
                        Shutdown();
                    }
                    catch
                    {
                    }
                });
            });
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);
    }
}
