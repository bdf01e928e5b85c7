/*
 * A WPF user control whose constructor only builds its element tree from markup and adds no
 * code-behind behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for FlashParcsMonthliesListActionUserControl.xaml
/// </summary>
public partial class FlashParcsMonthliesListActionUserControl : UserControl
{
    public FlashParcsMonthliesListActionUserControl()
    {
        InitializeComponent();
    }
}
