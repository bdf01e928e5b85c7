/*
 * Code-behind with nothing but the InitializeComponent call, leaving this control's content and
 * bindings to its XAML and its inherited DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for ParkingBaseTicketDetailsUserControl.xaml
    /// </summary>
    public partial class ParkingBaseTicketDetailsUserControl : UserControl
    {
        public ParkingBaseTicketDetailsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
