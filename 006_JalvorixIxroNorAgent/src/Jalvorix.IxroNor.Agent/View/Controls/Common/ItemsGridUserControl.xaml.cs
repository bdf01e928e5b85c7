using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Common;

/// <summary>
/// A read-only grid of ItemsSource with SelectedItem; its columns are set by the view that hosts it.
/// </summary>
public partial class ItemsGridUserControl : UserControl
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsGridUserControl), new PropertyMetadata(null));

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem), typeof(object), typeof(ItemsGridUserControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public ItemsGridUserControl()
    {
        InitializeComponent();
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public Telerik.Windows.Controls.GridViewColumnCollection Columns => Grid.Columns;
}
