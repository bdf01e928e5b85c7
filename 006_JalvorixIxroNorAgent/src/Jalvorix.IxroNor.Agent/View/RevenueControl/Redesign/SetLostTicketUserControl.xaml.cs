/*
 * Code-behind that only loads its XAML view; all behavior lives in markup.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

public partial class SetLostTicketUserControl : UserControl
{
    public SetLostTicketUserControl()
    {
        InitializeComponent();
    }
}
