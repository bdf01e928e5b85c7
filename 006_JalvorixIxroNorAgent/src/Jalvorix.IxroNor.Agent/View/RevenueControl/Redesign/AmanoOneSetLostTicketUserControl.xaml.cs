/*
 * A WPF user control whose constructor only builds its markup-defined element tree and adds no
 * behavior of its own.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for AmanoOneSetLostTicketUserControl.xaml
/// </summary>
public partial class AmanoOneSetLostTicketUserControl : UserControl
{
    public AmanoOneSetLostTicketUserControl()
    {
        InitializeComponent();
    }
}
