using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for IssueRulesFieldUserControl.xaml: the issue's rule description (HTML) in a browser.
/// </summary>
public partial class IssueRulesFieldUserControl : UserControl, IBrowserUserControl
{
    private readonly IssueRulesFieldControlViewModel _viewModel;

    public IssueRulesFieldUserControl(IssueRulesFieldControlViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = _viewModel;
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            await RulesView.EnsureCoreWebView2Async();
            RulesView.NavigateToString(_viewModel.Rules);
        };
    }

    public void Dispose() => RulesView.Dispose();
}
