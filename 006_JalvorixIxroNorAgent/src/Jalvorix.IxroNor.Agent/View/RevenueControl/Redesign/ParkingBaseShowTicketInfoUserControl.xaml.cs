/*
 * Code-behind that only runs InitializeComponent; everything this control shows comes from its
 * XAML together with whatever DataContext it is given.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for ParkingBaseShowTicketInfoUserControl.xaml
    /// </summary>
    public partial class ParkingBaseShowTicketInfoUserControl : UserControl
    {
        public ParkingBaseShowTicketInfoUserControl()
        {
            this.InitializeComponent();
        }
    }
}
