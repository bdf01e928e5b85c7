/*
 * Makes the injected notes field view model the data context, then passes IsValid and Dispose from
 * the IFieldsControl contract straight through to that view model.
 */
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for NotesFiledUserControl.xaml
/// </summary>
public partial class NotesFiledUserControl : UserControl, IFieldsControl
{
    /// <inheritdoc />
    public NotesFiledUserControl(NotesFieldControlViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = _viewModel;

        InitializeComponent();
    }

    private readonly NotesFieldControlViewModel _viewModel;

    /// <inheritdoc />
    public bool IsValid() => _viewModel.IsValid();


    /// <inheritdoc />
    public void Dispose() => _viewModel?.Dispose();
}
