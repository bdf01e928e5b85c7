/*
 * Code-behind with only the InitializeComponent call; this control's layout and bindings come from
 * its XAML and the DataContext it receives.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for ZeagSetPriceUserControl.xaml
    /// </summary>
    public partial class ZeagSetPriceUserControl : UserControl
    {
        public ZeagSetPriceUserControl()
        {
            this.InitializeComponent();
        }
    }
}
