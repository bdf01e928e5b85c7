/*
 * A WPF user control that builds its element tree and then watches its DataContext, handing itself
 * to any FlashParcsActionViewModel assigned there.
 */
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for FlashParcsActionUserControl.xaml
/// </summary>
public partial class FlashParcsActionUserControl : UserControl
{
    public FlashParcsActionUserControl()
    {
        InitializeComponent();
        // Subscribing after initialization catches every later change to the effective
        // DataContext, including one inherited from a parent element.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is FlashParcsActionViewModel)
        {
            (DataContext as FlashParcsActionViewModel).UserControl = this;
        }
    }
}
