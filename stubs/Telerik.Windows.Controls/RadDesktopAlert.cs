// Stand-in for Telerik UI for WPF's RadDesktopAlert (the package is not served here): a small borderless
// alert with a header, an icon column and content, shown for ShowDuration milliseconds by RadDesktopAlertManager.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadDesktopAlert : ContentControl
{
    public object? Header { get; set; }

    public object? Icon { get; set; }

    public double IconColumnWidth { get; set; }

    public Thickness IconMargin { get; set; }

    public int ShowDuration { get; set; } = 5000;

    internal UIElement BuildLayout()
    {
        var grid = new Grid { Margin = new Thickness(8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IconColumnWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());

        if (Icon is UIElement icon)
        {
            var iconHost = new ContentControl { Content = icon, Margin = IconMargin };
            Grid.SetRowSpan(iconHost, 2);
            grid.Children.Add(iconHost);
        }

        var header = new TextBlock { Text = Header?.ToString(), FontWeight = FontWeights.Bold };
        Grid.SetColumn(header, 1);
        grid.Children.Add(header);

        var body = new TextBlock { Text = Content?.ToString(), TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(body, 1);
        Grid.SetRow(body, 1);
        grid.Children.Add(body);

        return grid;
    }
}
