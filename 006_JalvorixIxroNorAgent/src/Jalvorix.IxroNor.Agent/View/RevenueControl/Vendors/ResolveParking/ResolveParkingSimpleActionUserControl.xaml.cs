/*
 * Code-behind for the simple resolve parking action control, which only loads its XAML.
 */
namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ResolveParking;

public partial class ResolveParkingSimpleActionUserControl
{
    public ResolveParkingSimpleActionUserControl()
    {
        InitializeComponent();
    }
}
