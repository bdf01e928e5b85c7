/*
 * Code-behind for a WPF confirmation window that takes its view model in the constructor and sets
 * it as DataContext before InitializeComponent builds the XAML, so bindings resolve against it.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Interaction logic for IPParkingConfirmDialog.xaml
    /// </summary>
    public partial class IPParkingConfirmDialog : Window
    {
        public IPParkingConfirmDialog(IPParkingConfirmDialogViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }
    }
}
