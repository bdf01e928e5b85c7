// Stand-in for Telerik UI for WPF's RadDesktopAlertManager (the package is not served here): shows each alert in
// its own topmost window in a corner of the screen (or of the attached window), stacked with the given spacing,
// and closes it after the alert's ShowDuration.
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Controls.Navigation;

public enum AlertScreenPosition
{
    TopLeft,
    TopCenter,
    TopRight,
    BottomLeft,
    BottomCenter,
    BottomRight
}

public class RadDesktopAlertManager
{
    private readonly AlertScreenPosition _position;
    private readonly double _spacing;
    private readonly List<(Window Window, RadDesktopAlert Alert)> _open = new();
    private Window? _owner;

    public RadDesktopAlertManager(AlertScreenPosition position, double spacing)
    {
        _position = position;
        _spacing = spacing;
    }

    public void Attach(Window window)
    {
        _owner = window;
    }

    public void Detach()
    {
        _owner = null;
    }

    public void ShowAlert(RadDesktopAlert alert, bool allowedDuplicates = true)
    {
        if (!allowedDuplicates && _open.Any(o => Equals(o.Alert.Content, alert.Content) && Equals(o.Alert.Header, alert.Header)))
        {
            return;
        }

        var width = double.IsNaN(alert.Width) ? 320 : alert.Width;
        var window = new Window
        {
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            Topmost = true,
            ShowActivated = false,
            SizeToContent = SizeToContent.Height,
            Width = width,
            Content = alert.BuildLayout()
        };

        var area = _owner != null && _owner.IsVisible && _owner.WindowState != WindowState.Minimized
            ? new Rect(_owner.Left, _owner.Top, _owner.ActualWidth, _owner.ActualHeight)
            : SystemParameters.WorkArea;
        var offset = _open.Sum(o => o.Window.ActualHeight + _spacing);

        window.Loaded += (_, _) =>
        {
            var left = _position switch
            {
                AlertScreenPosition.TopLeft or AlertScreenPosition.BottomLeft => area.Left + _spacing,
                AlertScreenPosition.TopCenter or AlertScreenPosition.BottomCenter => area.Left + (area.Width - width) / 2,
                _ => area.Right - width - _spacing
            };
            var top = _position is AlertScreenPosition.TopLeft or AlertScreenPosition.TopCenter or AlertScreenPosition.TopRight
                ? area.Top + _spacing + offset
                : area.Bottom - window.ActualHeight - _spacing - offset;
            window.Left = left;
            window.Top = top;
        };

        var entry = (window, alert);
        _open.Add(entry);
        window.Closed += (_, _) => _open.Remove(entry);

        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(alert.ShowDuration, 1)) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            window.Close();
        };

        window.Show();
        timer.Start();
    }
}
