/*
 * Main window that sits in the bottom-right corner of the work area and reloads its view model on
 * each activation. It clears the login password after logout and hides instead of closing.
 */
using System.ComponentModel;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainWindowViewModel _viewModel;

    public MainWindow(MainWindowViewModel viewModel,
        IEventAggregator eventAggregator)
    {
        _viewModel = viewModel;
        DataContext = _viewModel;
        InitializeComponent();
        // Login is a named element from the XAML, so this subscription must come after
        // InitializeComponent.
        eventAggregator.GetEvent<LogoutCompletedEvent>().Subscribe(Login.ClearPassword);

        Loaded += MainWindow_Loaded;
        MouseLeftButtonDown += (_, _) => DragMove();
    }

    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        // Load runs on every activation, not only the first.
        _viewModel.Load();
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var screen = SystemParameters.WorkArea;
        Left = screen.Right - Width;
        Top = screen.Bottom - Height;
        // Unsubscribing limits the corner placement to the first load.
        Loaded -= MainWindow_Loaded;
    }

    private void WindowClosingEventHandler(object? sender, CancelEventArgs eventArgs)
    {
        eventArgs.Cancel = true;
        Hide();
    }
}
