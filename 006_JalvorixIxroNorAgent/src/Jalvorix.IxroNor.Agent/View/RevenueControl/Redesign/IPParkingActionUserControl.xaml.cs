/*
 * A WPF user control whose code-behind only calls the generated initializer in its constructor,
 * leaving all layout and behavior to its markup.
 */
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for IPParkingActionUserControl.xaml
/// </summary>
public partial class IPParkingActionUserControl : UserControl
{
    public IPParkingActionUserControl()
    {
        InitializeComponent();
    }
}
