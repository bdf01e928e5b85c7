/*
 * Code-behind with no logic beyond InitializeComponent, so this control's layout and bindings are
 * defined in its XAML and the DataContext it receives.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for ParkingBaseSetPriceUserControl.xaml
    /// </summary>
    public partial class ParkingBaseSetPriceUserControl : UserControl
    {
        public ParkingBaseSetPriceUserControl()
        {
            this.InitializeComponent();
        }
    }
}
