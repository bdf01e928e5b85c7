using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
/// The incidents history: a paged grid of the report the view-model requests, its time-frame filter and commands.
/// </summary>
public partial class HistoryUserControl : UserControl
{
    public HistoryUserControl(IncidentHistoryViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
