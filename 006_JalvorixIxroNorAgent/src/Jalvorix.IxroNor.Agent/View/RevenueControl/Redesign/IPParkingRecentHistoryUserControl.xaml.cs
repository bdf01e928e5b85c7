/*
 * A WPF user control whose constructor only builds its element tree from markup and adds no logic
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for IPParkingRecentHistoryUserControl.xaml
/// </summary>
public partial class IPParkingRecentHistoryUserControl : UserControl
{
    public IPParkingRecentHistoryUserControl()
    {
        InitializeComponent();
    }
}
