/*
 * Code-behind for a WPF window whose view model is passed into the constructor and assigned to
 * DataContext before InitializeComponent, so the XAML bindings see it from the start.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Interaction logic for IPParkingSetLostTicketDialog.xaml
    /// </summary>
    public partial class IPParkingSetLostTicketDialog : Window
    {
        public IPParkingSetLostTicketDialog(IPParkingSetLostTicketDialogViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }
    }
}
