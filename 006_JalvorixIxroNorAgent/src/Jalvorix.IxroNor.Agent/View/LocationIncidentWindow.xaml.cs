/*
 * Borderless window for a location incident, bound to a view model that also gets a reference back
 * to the window. The style handlers add a single border when the window is shown and remove it
 * again on activation, load and maximize. Closing is turned into the view model's close command,
 * and the mouse handlers scroll, drag and toggle maximize.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.ViewModel.LocationIncident;

namespace Jalvorix.IxroNor.Agent.View;

/// <summary>
/// Interaction logic for LocationIncidentWindow.xaml
/// </summary>
public partial class LocationIncidentWindow : Window
{
    public LocationIncidentWindow(LocationIncidentWindowViewModel viewModel)
    {
        // The view model receives the window before the data context is set and before the XAML
        // loads.
        viewModel.View = this;
        DataContext = viewModel;
        InitializeComponent();
        Loaded += OnWindowLoaded;
        StateChanged += OnWindowStateChanged;
        IsVisibleChanged += OnWindowIsVisibleChanged;
        Activated += OnWindowActivated;
    }

    private void OnWindowActivated(object sender, EventArgs e)
    {
        if (WindowStyle == WindowStyle.SingleBorderWindow)
            WindowStyle = WindowStyle.None;
    }

    /// <summary>
    /// Each time the window becomes visible it gets a single border again, and the next Activated
    /// event removes it.
    /// </summary>
    private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
            WindowStyle = WindowStyle.SingleBorderWindow;
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        WindowStyle = WindowStyle.None;
    }

    private void OnWindowStateChanged(object sender, EventArgs e)
    {
        HandleWinMaximized();
    }

    private void HandleWinMaximized()
    {
        if (WindowState == WindowState.Maximized)
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStyle = WindowStyle.None;
        }
    }

    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        (DataContext as LocationIncidentWindowViewModel)?.CloseCommand.Execute(this);
        // Closing is always cancelled, so the window object stays alive after the close command
        // runs.
        e.Cancel = true;
    }

    private void ProblemsGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // A copy of the wheel event is raised on TopScrollViewer so that the outer scroll viewer
        // scrolls. The original event is not marked handled.
        var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = MouseWheelEvent
        };
        TopScrollViewer.RaiseEvent(eventArg);
    }

    private void DragMove(object sender, MouseButtonEventArgs e)
    {
        // Window.DragMove throws when the left button is not down, hence the check.
        if (e.LeftButton == MouseButtonState.Pressed)
            DragMove();
    }

    private void OnCaptionMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }
}
