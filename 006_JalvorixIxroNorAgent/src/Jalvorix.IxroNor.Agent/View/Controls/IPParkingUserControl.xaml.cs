/*
 * The IP parking view, which keeps the view model it is given and uses it as the binding source
 * for its XAML.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls
{
  /// <summary>
  /// Interaction logic for IPParkingUserControl.xaml
  /// </summary>
  public partial class IPParkingUserControl : UserControl
  {
    private readonly IPParkingUserControlViewModel _viewModel;

    public IPParkingUserControl(IPParkingUserControlViewModel viewModel)
    {
      _viewModel = viewModel;
      DataContext = _viewModel;
      InitializeComponent();
    }
  }
}
