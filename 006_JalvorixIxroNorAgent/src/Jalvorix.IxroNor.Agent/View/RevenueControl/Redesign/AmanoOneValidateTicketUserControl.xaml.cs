/*
 * A WPF user control whose only code-behind step is building its element tree from markup when it
 * is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for AmanoOneValidateTicketUserControl.xaml
/// </summary>
public partial class AmanoOneValidateTicketUserControl : UserControl
{
    public AmanoOneValidateTicketUserControl()
    {
        InitializeComponent();
    }
}
