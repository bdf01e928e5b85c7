/*
 * Builds its UI solely from XAML through InitializeComponent, with no further code-behind logic.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.Flowbird;

public partial class FlowbirdSetLostTicketUserControl : UserControl
{
    public FlowbirdSetLostTicketUserControl()
    {
        InitializeComponent();
    }
}
