// Stand-in for Hardcodet.NotifyIcon.Wpf's interop layer (the package is not served here): the notification-area
// icon itself, a Windows Forms NotifyIcon shown while it has an icon.
namespace Hardcodet.Wpf.TaskbarNotification.Interop;

public sealed class TrayIconHost : IDisposable
{
    private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new();

    public TrayIconHost()
    {
        _notifyIcon.MouseUp += (_, e) =>
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                RightClick?.Invoke();
            }
        };
        _notifyIcon.MouseDoubleClick += (_, _) => DoubleClick?.Invoke();
    }

    public event Action? RightClick;

    public event Action? DoubleClick;

    public System.Drawing.Icon? Icon
    {
        get => _notifyIcon.Icon;
        set
        {
            _notifyIcon.Icon = value;
            _notifyIcon.Visible = value != null;
        }
    }

    public string? Text
    {
        get => _notifyIcon.Text;
        set => _notifyIcon.Text = value == null || value.Length < 128 ? value ?? string.Empty : value[..127];
    }

    public void Dispose()
    {
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
    }
}
