/*
 * A WPF user control whose code-behind only calls the generated initializer in its constructor, so
 * its whole appearance and behavior is defined in markup.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for AmanoOneSimpleActionUserControl.xaml
/// </summary>
public partial class AmanoOneSimpleActionUserControl : UserControl
{
    public AmanoOneSimpleActionUserControl()
    {
        InitializeComponent();
    }
}
