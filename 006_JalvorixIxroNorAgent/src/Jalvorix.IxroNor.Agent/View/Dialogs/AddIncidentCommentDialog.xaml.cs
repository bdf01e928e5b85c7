/*
 * Code-behind for a WPF window that, as soon as it starts to close, detaches its own Closing
 * handler and then calls OnClosing on the view model held in DataContext.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AddIncidentCommentDialog.xaml
    /// </summary>
    public partial class AddIncidentCommentDialog : Window
    {
        public AddIncidentCommentDialog()
        {
            InitializeComponent();

            Closing += ConfigureHistoryDialog_Closing;
        }

        private void ConfigureHistoryDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing the handler first means a later close attempt won't call OnClosing again;
            // the cast fails if DataContext is null or another type.
            Closing -= ConfigureHistoryDialog_Closing;
            ((AddIncidentCommentDialogViewModel)DataContext).OnClosing();
        }
    }
}
