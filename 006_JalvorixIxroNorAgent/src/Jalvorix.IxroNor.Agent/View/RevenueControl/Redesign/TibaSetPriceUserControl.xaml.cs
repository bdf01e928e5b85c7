/*
 * Code-behind that only runs InitializeComponent and adds no logic, so this control's layout and
 * bindings are defined in its XAML alone.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaSetPriceUserControl.xaml
    /// </summary>
    public partial class TibaSetPriceUserControl : UserControl
    {
        public TibaSetPriceUserControl()
        {
            this.InitializeComponent();
        }
    }
}
