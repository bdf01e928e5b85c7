/*
 * A WPF user control whose code-behind adds no logic; its constructor only builds the element tree
 * from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for DataparcActionUserControl.xaml
/// </summary>
public partial class DataparcActionUserControl : UserControl
{
    public DataparcActionUserControl()
    {
        InitializeComponent();
    }
}
