/*
 * Window that shows notifications, with the injected view model set as the data context before the
 * XAML loads.
 */
using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View;

/// <summary>
/// Interaction logic for NotificationsWindow.xaml
/// </summary>
public partial class NotificationsWindow : Window
{
    public NotificationsWindow(NotificationsWindowViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
