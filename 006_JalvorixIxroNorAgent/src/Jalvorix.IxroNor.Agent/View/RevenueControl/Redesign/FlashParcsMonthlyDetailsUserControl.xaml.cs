/*
 * A WPF user control whose code-behind does nothing but build its element tree from markup when it
 * is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for FlashParcsMonthlyDetailsUserControl.xaml
/// </summary>
public partial class FlashParcsMonthlyDetailsUserControl : UserControl
{
    public FlashParcsMonthlyDetailsUserControl()
    {
        InitializeComponent();
    }
}
