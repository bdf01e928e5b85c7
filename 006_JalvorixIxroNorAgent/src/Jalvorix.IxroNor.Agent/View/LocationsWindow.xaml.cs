/*
 * Draggable locations window whose search bar takes focus on every activation. It closes through
 * the view model's close command whenever a LocationCallEvent is published, and the re-call button
 * runs its command and then hides the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View;

/// <summary>
/// Interaction logic for LocationsWindow.xaml
/// </summary>
public partial class LocationsWindow : Window
{
    private SubscriptionToken _token;

    public LocationsWindow(LocationsWindowViewModel viewModel, IEventAggregator eventAggregator)
    {
        DataContext = viewModel;
        InitializeComponent();

        MouseLeftButtonDown += (_, _) => DragMove();
        // Prism delivers the event on the publisher's thread by default, so the close command is
        // marshalled through the application dispatcher.
        _token = eventAggregator.GetEvent<LocationCallEvent>().Subscribe(_ =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                viewModel.CloseCommand.Execute(this);
            });
        });

        Activated += LocationsWindow_Activated;
    }

    private void LocationsWindow_Activated(object sender, EventArgs e)
    {
        SearchBar.Focus();
    }

    private void ReCallButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The press is marked handled before the command check, so the button's own click does not
        // also fire. The window hides only when the command can execute.
        e.Handled = true;

        if (sender is Button button)
        {
            if (button.Command?.CanExecute(button.CommandParameter) == true)
            {
                button.Command.Execute(button.CommandParameter);
                Hide();
            }
        }
    }
}
