/*
 * Minimal code-behind: the constructor loads the markup-defined view, and the class declares
 * nothing else.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.ParkingBase.Actions.Monthlies;

public partial class ParkingBaseMonthliesListActionUserControl : UserControl
{
    public ParkingBaseMonthliesListActionUserControl()
    {
        InitializeComponent();
    }
}
