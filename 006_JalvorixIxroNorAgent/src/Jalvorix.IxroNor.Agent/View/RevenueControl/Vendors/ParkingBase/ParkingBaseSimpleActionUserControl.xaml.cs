/*
 * Code-behind limited to loading the XAML-defined interface when the control is constructed.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase;

public partial class ParkingBaseSimpleActionUserControl : UserControl
{
    public ParkingBaseSimpleActionUserControl()
    {
        InitializeComponent();
    }
}
