/*
 * Shows a notification popup whose XAML bindings resolve against the injected view model, set as
 * the data context after initialization.
 */
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for NotificationPopup.xaml
/// </summary>
public partial class NotificationPopup : UserControl
{
    public NotificationPopup(NotificationPopupViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
