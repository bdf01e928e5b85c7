// Stand-in for Hardcodet.NotifyIcon.Wpf's TaskbarIcon (the package is not served here): a WPF element that shows
// an icon in the notification area (through the Windows Forms NotifyIcon), opens its WPF ContextMenu on a right
// click, runs DoubleClickCommand on a double click and shows a custom balloon (any WPF element) near the tray.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification.Interop;

namespace Hardcodet.Wpf.TaskbarNotification;

public class TaskbarIcon : FrameworkElement, IDisposable
{
    private readonly TrayIconHost _host = new();
    private Popup? _balloon;
    private DispatcherTimer? _balloonTimer;
    private bool _disposed;

    public TaskbarIcon()
    {
        _host.RightClick += OnRightClick;
        _host.DoubleClick += OnDoubleClick;
        Visibility = Visibility.Collapsed;
    }

    public System.Drawing.Icon? Icon
    {
        get => _host.Icon;
        set => _host.Icon = value;
    }

    public string? ToolTipText
    {
        get => _host.Text;
        set => _host.Text = value;
    }

    public ICommand? DoubleClickCommand { get; set; }

    public bool IsDisposed => _disposed;

    public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
    {
        if (_disposed)
        {
            return;
        }

        CloseBalloon();

        var area = SystemParameters.WorkArea;
        balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = balloon.DesiredSize;

        _balloon = new Popup
        {
            Child = balloon,
            AllowsTransparency = true,
            PopupAnimation = animation,
            Placement = PlacementMode.AbsolutePoint,
            HorizontalOffset = area.Right - size.Width,
            VerticalOffset = area.Bottom - size.Height,
            StaysOpen = true,
            DataContext = DataContext
        };
        _balloon.IsOpen = true;

        if (timeout.HasValue)
        {
            _balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
            _balloonTimer.Tick += (_, _) => CloseBalloon();
            _balloonTimer.Start();
        }
    }

    public void CloseBalloon()
    {
        _balloonTimer?.Stop();
        _balloonTimer = null;
        if (_balloon != null)
        {
            _balloon.IsOpen = false;
            _balloon.Child = null;
            _balloon = null;
        }
    }

    private void OnRightClick()
    {
        if (ContextMenu == null)
        {
            return;
        }

        ContextMenu.DataContext ??= DataContext;
        ContextMenu.Placement = PlacementMode.MousePoint;
        ContextMenu.IsOpen = true;
    }

    private void OnDoubleClick()
    {
        var command = DoubleClickCommand;
        if (command != null && command.CanExecute(null))
        {
            command.Execute(null);
        }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == DataContextProperty && ContextMenu != null)
        {
            ContextMenu.DataContext = e.NewValue;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        CloseBalloon();
        _host.Dispose();
    }
}
