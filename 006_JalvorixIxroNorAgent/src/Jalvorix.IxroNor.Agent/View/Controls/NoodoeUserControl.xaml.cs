using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for NoodoeUserControl.xaml: the Noodoe EV-charging tab.
/// </summary>
public partial class NoodoeUserControl : UserControl
{
    public NoodoeUserControl(NoodoeUserControlViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
