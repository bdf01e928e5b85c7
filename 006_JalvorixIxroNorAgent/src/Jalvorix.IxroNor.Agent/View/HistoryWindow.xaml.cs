/*
 * Builds a window that hosts two history views from the injected control factory and keeps the
 * maximize and normalize flags in step with the window state.
 */
using System.Windows;

namespace Jalvorix.IxroNor.Agent.View;

public partial class HistoryWindow : Window
{
    public HistoryWindow(IControlFactory controlFactory)
    {
        InitializeComponent();

        var historyUserControl = controlFactory.CreateHistoryUserControl(null);

        IncidentsContainer.Children.Add(historyUserControl);

        var callCenterHistoryUserControl = controlFactory.CreateCallCenterHistoryUserControl();

        CallsContainer.Children.Add(callCenterHistoryUserControl);

        StateChanged += (_, _) =>
        {
            // The flags are set only when the data context derives from ViewModelBase, and they
            // are always opposite, so exactly one is true.
            if (DataContext is ViewModel.ViewModelBase viewModel)
            {
                viewModel.MaximizeVisible = WindowState != WindowState.Maximized;
                viewModel.NormalizeVisible = WindowState == WindowState.Maximized;
            }
        };
    }
}
