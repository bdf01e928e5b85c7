/*
 * A WPF user control whose code-behind only calls the generated initializer in its constructor, so
 * its layout and behavior come from markup.
 */
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for IPParkingShowTicketInfoUserControl.xaml
/// </summary>
public partial class IPParkingShowTicketInfoUserControl : UserControl
{
    public IPParkingShowTicketInfoUserControl()
    {
        InitializeComponent();
    }
}
