/*
 * A WPF user control whose constructor builds its element tree from markup and adds no behavior of
 * its own.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for AmanoOneUseCredentialUserControl.xaml
/// </summary>
public partial class AmanoOneUseCredentialUserControl : UserControl
{
    public AmanoOneUseCredentialUserControl()
    {
        InitializeComponent();
    }
}
