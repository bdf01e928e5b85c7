/*
 * Plain code-behind: its constructor initializes the XAML-defined view and nothing more.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

public partial class ShowTicketInfoUserControl : UserControl
{
    public ShowTicketInfoUserControl()
    {
        InitializeComponent();
    }
}
