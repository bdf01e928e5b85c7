/*
 * Code-behind that builds the XAML first and then sets the given view model as DataContext.
 */
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View
{
    public partial class AnonymousCallWindow
    {
        public AnonymousCallWindow(AnonymousCallWindowViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
