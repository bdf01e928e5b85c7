using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Reports the call's audio quality with notes; the view-model publishes them on Save.
    /// </summary>
    public partial class SupportDialog : Window
    {
        public SupportDialog(SupportDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
