/*
 * Shows desktop alerts of four severities through one Telerik RadDesktopAlertManager. Each
 * severity has three entry points. Without a window it uses the active or main window, with a
 * window it attaches alerts to that window, and the Global form passes no window, so the manager
 * is detached. Each path builds and shows the alert on the WPF application's dispatcher, as a
 * themed RadDesktopAlert whose header and icon come from the two static maps.
 */
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Jalvorix.IxroNor.Agent.Utils;
using Window = System.Windows.Window;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class WpfNotificationsService : IWpfNotificationsService
    {
        /// <summary>
        /// Converted to milliseconds for ShowDuration, so 6 seconds gives 6000.
        /// </summary>
        private static readonly TimeSpan DefaultCloseTimeout = TimeSpan.FromSeconds(6);

        /// <summary>
        /// Both maps are indexed directly, so a NotificationType missing from either one throws
        /// KeyNotFoundException when an alert is built.
        /// </summary>
        private static readonly Dictionary<NotificationType, string> HeaderMap =
            new Dictionary<NotificationType, string>
            {
                { NotificationType.Success, "Success" },
                { NotificationType.Info, "Info" },
                { NotificationType.Warning, "Warning" },
                { NotificationType.Error, "Error" }
            };

        private static readonly Dictionary<NotificationType, string> IconFileNameMap =
            new Dictionary<NotificationType, string>
            {
                { NotificationType.Success, "HandySuccessIcon.png" },
                { NotificationType.Info, "HandyInfoIcon.png" },
                { NotificationType.Warning, "HandyWarningIcon.png" },
                { NotificationType.Error, "HandyErrorIcon.png" }
            };

        private readonly RadDesktopAlertManager _alertManager;

        private const int IconColumnWidth = 32;

        public WpfNotificationsService()
        {
            // One manager is shared by every call, so its attached window is whatever the latest
            // notification set.
            _alertManager = new RadDesktopAlertManager(AlertScreenPosition.BottomLeft, 10);
        }

        public void Success(string message)
        {
            Success(message, GetActiveWindow());
        }

        public void Success(string message, Window parent)
        {
            ShowNotification(message, NotificationType.Success, parent);
        }

        public void SuccessGlobal(string message)
        {
            ShowGlobalNotification(message, NotificationType.Success);
        }

        public void Info(string message)
        {
            Info(message, GetActiveWindow());
        }

        public void Info(string message, Window parent)
        {
            ShowNotification(message, NotificationType.Info, parent);
        }

        public void InfoGlobal(string message)
        {
            ShowGlobalNotification(message, NotificationType.Info);
        }

        public void Warning(string message)
        {
            Warning(message, GetActiveWindow());
        }

        public void Warning(string message, Window parent)
        {
            ShowNotification(message, NotificationType.Warning, parent);
        }

        public void WarningGlobal(string message)
        {
            ShowGlobalNotification(message, NotificationType.Warning);
        }

        public void Error(string message)
        {
            Error(message, GetActiveWindow());
        }

        public void Error(string message, Window parent)
        {
            ShowNotification(message, NotificationType.Error, parent);
        }

        public void ErrorGlobal(string message)
        {
            ShowGlobalNotification(message, NotificationType.Error);
        }

        private void ShowNotification(string message, NotificationType type, Window parent = null)
        {
            // Dispatcher.Invoke blocks until the alert is shown. WPF controls must be created and
            // shown on the dispatcher's thread, so calls made from background threads are
            // marshalled there.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => { InitializeAndShow(message, type, parent); }));
        }

        private void ShowGlobalNotification(string message, NotificationType type)
        {
            ShowNotification(message, type);
        }

        private void InitializeAndShow(string message, NotificationType type, Window parent)
        {
            RadDesktopAlert notification = CreateRadDesktopAlert(message, type);

            // Attach or Detach runs on every call, so a Global alert detaches the manager even if
            // an earlier alert had attached it to a window.
            if (parent != null)
            {
                _alertManager.Attach(parent);
            }
            else
            {
                _alertManager.Detach();
            }

            _alertManager.ShowAlert(notification, allowedDuplicates: true);
        }

        private RadDesktopAlert CreateRadDesktopAlert(string message, NotificationType type)
        {
            var notification = new RadDesktopAlert
            {
                Content = message,
                IconColumnWidth = IconColumnWidth,
                ShowDuration = (int)DefaultCloseTimeout.TotalMilliseconds,
                IconMargin = new System.Windows.Thickness(0, 0, 5, 0),
                Header = HeaderMap[type],
                Icon = LoadIcon(IconFileNameMap[type]),
                Width = 320
            };

            StyleManager.SetTheme(notification, new Windows11Theme());

            return notification;
        }

        private System.Windows.Controls.Image LoadIcon(string fileName)
        {
            // The pack URI loads the icon as a resource compiled into the Jalvorix.IxroNor.Agent
            // assembly under Resources/Icons, so the file name must match one that is built into
            // it.
            var iconBitmapImageMessage =
                new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/" + fileName, UriKind.Absolute));

            System.Windows.Controls.Image icon = new System.Windows.Controls.Image
            {
                Source = iconBitmapImageMessage
            };
            
            return icon;
        }

        /// <summary>
        /// Runs on the dispatcher so it can be called from any thread; it returns the first window
        /// whose IsActive is set, or MainWindow when no window of the application is active.
        /// </summary>
        private Window GetActiveWindow()
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
                System.Windows.Application.Current.Windows
                    .OfType<Window>()
                    .FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current.MainWindow);
        }
    }
}
