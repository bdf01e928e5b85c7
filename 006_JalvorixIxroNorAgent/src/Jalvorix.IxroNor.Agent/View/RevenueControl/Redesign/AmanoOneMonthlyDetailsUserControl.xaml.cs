/*
 * A WPF user control whose code-behind does nothing except build its element tree from markup when
 * it is constructed.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for AmanoOneMonthlyDetailsUserControl.xaml
/// </summary>
public partial class AmanoOneMonthlyDetailsUserControl : UserControl
{
    public AmanoOneMonthlyDetailsUserControl()
    {
        InitializeComponent();
    }
}
