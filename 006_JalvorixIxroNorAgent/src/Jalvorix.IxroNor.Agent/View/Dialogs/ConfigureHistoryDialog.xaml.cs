using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.View.Dialogs;

/// <summary>
/// Chooses the history grid's columns: the caller sets a ConfigureHistoryDialogViewModel as DataContext and reads
/// DialogResult. A column moves between the shown and hidden lists with the Hide/Show buttons.
/// </summary>
public partial class ConfigureHistoryDialog : Window
{
    public ConfigureHistoryDialog()
    {
        InitializeComponent();
    }

    private void OnHideColumnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is ConfigureHistoryDialogViewModel viewModel && SelectedGrid.SelectedItem is HistoryColumnViewModel column)
        {
            viewModel.SelectedHistoryColumns.Remove(column);
            viewModel.UnselectedHistoryColumns.Add(column);
        }
    }

    private void OnShowColumnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is ConfigureHistoryDialogViewModel viewModel && UnselectedGrid.SelectedItem is HistoryColumnViewModel column)
        {
            viewModel.UnselectedHistoryColumns.Remove(column);
            viewModel.SelectedHistoryColumns.Add(column);
        }
    }
}
