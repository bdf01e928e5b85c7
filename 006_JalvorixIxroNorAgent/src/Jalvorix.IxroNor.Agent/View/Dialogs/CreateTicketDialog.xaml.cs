using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Creates a ticket: title, status and description, checked and published by the view-model.
    /// </summary>
    public partial class CreateTicketDialog : Window
    {
        public CreateTicketDialog(CreateTicketDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
