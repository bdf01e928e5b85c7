/*
 * The dashboard view, which takes its view model through the constructor and binds to it.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls
{
  /// <summary>
  /// Interaction logic for DashboardUserControl.xaml
  /// </summary>
  public partial class DashboardUserControl : UserControl
  {
    public DashboardUserControl(DashboardUserControlViewModel viewModel)
    {
      // DataContext is set before the XAML loads, so bindings resolve against the view model from
      // the start.
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
