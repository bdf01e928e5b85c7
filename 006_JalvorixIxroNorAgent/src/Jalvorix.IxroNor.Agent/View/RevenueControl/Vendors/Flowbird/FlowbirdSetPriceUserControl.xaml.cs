/*
 * Only constructs the XAML-described interface; no events, properties or state are added.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.Flowbird;

public partial class FlowbirdSetPriceUserControl : UserControl
{
    public FlowbirdSetPriceUserControl()
    {
        InitializeComponent();
    }

}
