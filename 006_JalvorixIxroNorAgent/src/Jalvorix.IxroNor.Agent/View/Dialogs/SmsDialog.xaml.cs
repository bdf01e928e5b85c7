using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Sends an SMS to a phone number through the view-model.
    /// </summary>
    public partial class SmsDialog : Window
    {
        public SmsDialog(SmsDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
