/*
 * Hosts the Mitte view: the caller supplies the view model, and it becomes the data context that
 * the XAML bindings read from.
 */
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Mitte;

namespace Jalvorix.IxroNor.Agent.View.Controls.Mitte
{
    /// <summary>
    /// Interaction logic for MitteUserControl.xaml
    /// </summary>
    public partial class MitteUserControl : UserControl
    {
        public MitteUserControl(MitteUserControlViewModel viewModel)
        {
            // The view model is assigned before InitializeComponent, so bindings created while the
            // XAML loads already have their source.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
