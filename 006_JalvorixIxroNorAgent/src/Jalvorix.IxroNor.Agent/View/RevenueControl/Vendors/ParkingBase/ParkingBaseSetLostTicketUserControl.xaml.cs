/*
 * Code-behind for the set-lost-ticket control. It only loads its XAML.
 */
namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase;

public partial class ParkingBaseSetLostTicketUserControl
{
    public ParkingBaseSetLostTicketUserControl()
    {
        InitializeComponent();
    }
}
