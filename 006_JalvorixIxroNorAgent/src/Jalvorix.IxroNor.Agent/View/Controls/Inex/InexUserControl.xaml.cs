using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex;

namespace Jalvorix.IxroNor.Agent.View.Controls.Inex;

/// <summary>
///     Interaction logic for InexUserControl.xaml: the Inex LPR panel and its events grid.
/// </summary>
public partial class InexUserControl : UserControl
{
    public InexUserControl(InexUserControlViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
