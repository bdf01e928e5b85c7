/*
 * Whenever the data context changes, gives the PowerAutomateControlViewModel a reference to this
 * control and has it initialize its controls. The action button is enabled and shown only while a
 * data context exists.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for PowerAutomateControl.xaml
/// </summary>
public partial class PowerAutomateControl : UserControl
{
    public PowerAutomateControl()
    {
        InitializeComponent();
        this.DataContextChanged += OnPowerAutomateControlDataContextChanged;
    }

    private void OnPowerAutomateControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is PowerAutomateControlViewModel viewModel)
        {
            viewModel.UserControl = this;
            viewModel.InitializeControls();
        }

        // Any non-null data context, even one of another type, enables and shows the button; a
        // null one disables and collapses it.
        PowerAutomateControlButton.IsEnabled = DataContext is not null;
        PowerAutomateControlButton.Visibility = DataContext is not null ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Repeats the data-context steps, so a view model already present at load is given the control
    /// and initialized again.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is PowerAutomateControlViewModel viewModel)
        {
            viewModel.UserControl = this;
            viewModel.InitializeControls();
        }

        PowerAutomateControlButton.IsEnabled = DataContext is not null;
        PowerAutomateControlButton.Visibility = DataContext is not null ? Visibility.Visible : Visibility.Collapsed;
    }
}
