using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Fills in and sends the customer's receipt through the view-model.
    /// </summary>
    public partial class ReceiptDialog : Window
    {
        public ReceiptDialog(ReceiptDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
