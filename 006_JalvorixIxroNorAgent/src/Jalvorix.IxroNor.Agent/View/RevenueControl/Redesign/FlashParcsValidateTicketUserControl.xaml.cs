/*
 * A WPF user control whose only code-behind step is building its element tree from markup when it
 * is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for FlashParcsValidateTicketUserControl.xaml
/// </summary>
public partial class FlashParcsValidateTicketUserControl : UserControl
{
    public FlashParcsValidateTicketUserControl()
    {
        InitializeComponent();
    }
}
