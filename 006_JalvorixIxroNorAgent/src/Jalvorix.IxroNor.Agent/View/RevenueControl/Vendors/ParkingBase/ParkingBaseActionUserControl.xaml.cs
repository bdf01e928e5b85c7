/*
 * Code-behind for the parking base action control. It only loads its XAML.
 */
namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase;

public partial class ParkingBaseActionUserControl
{
    public ParkingBaseActionUserControl()
    {
        InitializeComponent();
    }
}
