/*
 * Code-behind that sets the given view model as DataContext before InitializeComponent builds the
 * XAML.
 */
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View
{
    public partial class AcceptedCallWindow
    {
        public AcceptedCallWindow(AcceptedCallWindowViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }
    }
}
