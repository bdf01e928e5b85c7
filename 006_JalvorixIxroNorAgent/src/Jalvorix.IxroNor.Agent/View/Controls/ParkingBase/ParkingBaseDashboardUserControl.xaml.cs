/*
 * Hosts the ParkingBase dashboard and binds it to the view model passed in by the caller.
 */
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

namespace Jalvorix.IxroNor.Agent.View.Controls.ParkingBase
{
    public partial class ParkingBaseDashboardUserControl : UserControl
    {
        /// <summary>
        /// Any IParkingBaseDashboardViewModel implementation can be used. It is set before the XAML
        /// loads so that bindings resolve against it immediately.
        /// </summary>
        public ParkingBaseDashboardUserControl(IParkingBaseDashboardViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
