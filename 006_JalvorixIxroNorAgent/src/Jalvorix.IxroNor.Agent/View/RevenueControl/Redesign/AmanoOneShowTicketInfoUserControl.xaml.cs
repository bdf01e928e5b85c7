/*
 * A WPF user control with no code-behind logic; constructing it builds its element tree from
 * markup and nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for AmanoOneShowTicketInfoUserControl.xaml
/// </summary>
public partial class AmanoOneShowTicketInfoUserControl : UserControl
{
    public AmanoOneShowTicketInfoUserControl()
    {
        InitializeComponent();
    }
}
