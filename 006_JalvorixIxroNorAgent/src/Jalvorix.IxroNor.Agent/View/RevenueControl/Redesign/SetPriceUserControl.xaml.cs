/*
 * Constructor loads the XAML layout; the class adds no other logic.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

public partial class SetPriceUserControl : UserControl
{
    public SetPriceUserControl()
    {
        InitializeComponent();
    }
}
