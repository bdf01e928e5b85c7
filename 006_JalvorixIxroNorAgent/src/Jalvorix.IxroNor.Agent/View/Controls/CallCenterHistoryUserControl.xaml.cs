using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
/// The call-centre call history: the calls of the chosen period, with the incident each is linked to.
/// </summary>
public partial class CallCenterHistoryUserControl : UserControl
{
    public CallCenterHistoryUserControl(CallCenterHistoryViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
        viewModel.DataGrid = CallsGrid;
    }
}
