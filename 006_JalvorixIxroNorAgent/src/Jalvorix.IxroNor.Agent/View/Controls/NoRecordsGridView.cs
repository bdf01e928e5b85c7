/*
 * Extends the Telerik RadGridView so that a centered text message appears when HasNoRecords
 * becomes true, and the scrolling rows part can be collapsed at the same time. OnApplyTemplate
 * creates the message TextBlock once, places it in the template's first Grid and looks up the rows
 * part. The change callback on HasNoRecords then shows or hides both. A value that arrives before
 * the template is applied only creates the TextBlock, and OnApplyTemplate later sets its
 * visibility from HasNoRecords.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

public class NoRecordsGridView : RadGridView
{
    /// <summary>
    /// The text is read only when the TextBlock is first created in EnsureNotRecordsTextBlock.
    /// </summary>
    public static readonly DependencyProperty NoRecordsTextProperty =
        DependencyProperty.Register(nameof(NoRecordsText), typeof(string), typeof(NoRecordsGridView),
            new PropertyMetadata("No records found"));

    /// <summary>
    /// When false, which is the default, the rows part is collapsed while the message shows. When
    /// true, the rows stay visible beneath it.
    /// </summary>
    public static readonly DependencyProperty ShowGridWhenNoRecordsProperty =
        DependencyProperty.Register(nameof(ShowGridWhenNoRecords), typeof(bool), typeof(NoRecordsGridView),
            new PropertyMetadata(false));

    /// <summary>
    /// The callback acts only on true or false, so setting null leaves the current visibility as it
    /// is.
    /// </summary>
    public static readonly DependencyProperty HasNoRecordsProperty = DependencyProperty.Register(
        nameof(HasNoRecords), typeof(bool?), typeof(NoRecordsGridView),
        new PropertyMetadata(false, OnHasNoRecordsChanged));

    public string NoRecordsText
    {
        get => (string)GetValue(NoRecordsTextProperty);
        set => SetValue(NoRecordsTextProperty, value);
    }

    public bool ShowGridWhenNoRecords
    {
        get => (bool)GetValue(ShowGridWhenNoRecordsProperty);
        set => SetValue(ShowGridWhenNoRecordsProperty, value);
    }

    public bool? HasNoRecords
    {
        get => (bool?)GetValue(HasNoRecordsProperty);
        set => SetValue(HasNoRecordsProperty, value);
    }

    private static void OnHasNoRecordsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not NoRecordsGridView grid)
        {
            return;
        }

        if (e.NewValue is not bool hasNoRecords)
        {
            return;
        }

        if (hasNoRecords)
        {
            grid.ShowNoRecordsMessage();
        }
        else
        {
            grid.HideNoRecordsMessage();
        }
    }

    private TextBlock _noRecordText;

    private Control _itemsPresenter;

    /// <inheritdoc />
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        EnsureNotRecordsTextBlock();

        // The message goes into the first Grid found among the template's descendants, in row 2,
        // spanning two rows and two columns.
        var gridRoot = this.ChildrenOfType<Grid>().FirstOrDefault();
        if (_noRecordText is null)
        {
            return;
        }

        _noRecordText.SetValue(Grid.RowProperty, 2);
        _noRecordText.SetValue(Grid.RowSpanProperty, 2);
        _noRecordText.SetValue(Grid.ColumnSpanProperty, 2);
        _noRecordText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        _noRecordText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        _noRecordText.TextAlignment = TextAlignment.Center;
        // This margin replaces the one given in EnsureNotRecordsTextBlock.
        _noRecordText.Margin = new Thickness(0, 70, 0, 10);

        // Syncs with any HasNoRecords value set before the template existed.
        _noRecordText.Visibility = HasNoRecords == true ? Visibility.Visible : Visibility.Collapsed;

        if (gridRoot is null)
        {
            return;
        }

        // When the template is reapplied, the same TextBlock is detached from its old panel,
        // because adding an element that still has a parent throws.
        if (_noRecordText.Parent is not null)
        {
            (_noRecordText.Parent as Panel)?.Children.Remove(_noRecordText);
        }

        // If no Control of that name is found, _itemsPresenter stays null and only the message is
        // toggled.
        _itemsPresenter = gridRoot.FindName("PART_ItemsScrollViewer") as Control;
        // Added last, so it draws above the earlier children in the same cell.
        gridRoot.Children.Add(_noRecordText);
    }

    private void EnsureNotRecordsTextBlock()
    {
        _noRecordText ??= new TextBlock
        {
            Margin = new Thickness(10, 30, 10, 10),
            Padding = new Thickness(10),
            Text = NoRecordsText,
            FontSize = 18,
            VerticalAlignment = VerticalAlignment.Top,
            Visibility = Visibility.Visible
        };
    }

    private void ShowNoRecordsMessage()
    {
        if (HasNoRecords is not true)
        {
            return;
        }

        EnsureNotRecordsTextBlock();

        if (_noRecordText is null)
        {
            return;
        }

        _noRecordText.Visibility = Visibility.Visible;

        if (_itemsPresenter is not null)
        {
            // With HasNoRecords true and ShowGridWhenNoRecords false, the message is shown and the
            // rows part is collapsed.
            _itemsPresenter.Visibility = ShowGridWhenNoRecords ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void HideNoRecordsMessage()
    {
        if (HasNoRecords is not false)
        {
            return;
        }

        if (_noRecordText is not null)
        {
            _noRecordText.Visibility = Visibility.Collapsed;
            if (_itemsPresenter is not null)
            {
                // Restores the rows part if showing the message had collapsed it.
                _itemsPresenter.Visibility = Visibility.Visible;
            }
        }
    }
}
