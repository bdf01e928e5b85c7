/*
 * Makes the injected view model the data context, then applies the Telerik Office2019 theme to
 * five named XAML controls: the grid, the pager, the time frame combo box and two date pickers.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for OcraUserControl.xaml
/// </summary>
public partial class OcraUserControl : UserControl
{
    private readonly OcraUserControlViewModel _viewModel;

    /// <inheritdoc />
    public OcraUserControl(OcraUserControlViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = _viewModel;

        InitializeComponent();

        // Must follow InitializeComponent, because the named fields are null until it runs.
        StyleManager.SetTheme(OcraGrid, new Office2019Theme());
        StyleManager.SetTheme(Pager, new Office2019Theme());

        StyleManager.SetTheme(TimeFrameComboBox, new Office2019Theme());
        StyleManager.SetTheme(FromDatePicker, new Office2019Theme());
        StyleManager.SetTheme(ToDatePicker, new Office2019Theme());
    }
}
