/*
 * A WPF user control whose code-behind does nothing beyond calling the generated initializer in
 * its constructor, leaving everything else to its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for IPParkingSimpleActionUserControl.xaml
/// </summary>
public partial class IPParkingSimpleActionUserControl : UserControl
{
    public IPParkingSimpleActionUserControl()
    {
        InitializeComponent();
    }
}
