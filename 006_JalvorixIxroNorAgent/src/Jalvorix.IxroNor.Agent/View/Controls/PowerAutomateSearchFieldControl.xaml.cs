/*
 * Makes the injected search field view model the data context for the IFieldsControl contract.
 * Dispose is empty and IsValid always returns true.
 */
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for PowerAutomateSearchFieldControl.xaml
/// </summary>
public partial class PowerAutomateSearchFieldControl : UserControl, IFieldsControl
{
    private readonly PowerAutomateSearchFieldControlViewModel _viewModel;

    /// <inheritdoc />
    public PowerAutomateSearchFieldControl(PowerAutomateSearchFieldControlViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = _viewModel;
        InitializeComponent();
    }

    /// <inheritdoc />
    public void Dispose()
    {
    }

    /// <inheritdoc />
    public bool IsValid() => true;
}
