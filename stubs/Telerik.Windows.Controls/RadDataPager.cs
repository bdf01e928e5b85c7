// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): RadDataPager, first/previous/next/last buttons and
// "page n of m" over Source, PageSize items a page. A Source that pages itself (IPagedCollectionView) is moved
// between pages and is also PagedSource; any other list is cut into pages and PagedSource holds the current page
// (bind the grid's ItemsSource to it).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls;

public class RadDataPager : ContentControl
{
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        nameof(Source), typeof(IEnumerable), typeof(RadDataPager), new PropertyMetadata(null, OnSourceChanged));

    public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
        nameof(PageSize), typeof(int), typeof(RadDataPager), new PropertyMetadata(0, OnPageSizeChanged));

    public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
        nameof(PageIndex), typeof(int), typeof(RadDataPager),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPageIndexChanged));

    private static readonly DependencyPropertyKey PagedSourcePropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(PagedSource), typeof(IEnumerable), typeof(RadDataPager), new PropertyMetadata(null));

    public static readonly DependencyProperty PagedSourceProperty = PagedSourcePropertyKey.DependencyProperty;

    private readonly ObservableCollection<object> _page = new();
    private readonly TextBlock _pageText = new() { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
    private bool _moving;

    public RadDataPager()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(CreateButton("|<", () => MoveTo(0)));
        panel.Children.Add(CreateButton("<", () => MoveTo(PageIndex - 1)));
        panel.Children.Add(_pageText);
        panel.Children.Add(CreateButton(">", () => MoveTo(PageIndex + 1)));
        panel.Children.Add(CreateButton(">|", () => MoveTo(PageCount - 1)));
        Content = panel;
        ShowPage();
    }

    public IEnumerable? Source
    {
        get => (IEnumerable?)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public int PageSize
    {
        get => (int)GetValue(PageSizeProperty);
        set => SetValue(PageSizeProperty, value);
    }

    public int PageIndex
    {
        get => (int)GetValue(PageIndexProperty);
        set => SetValue(PageIndexProperty, value);
    }

    public IEnumerable? PagedSource => (IEnumerable?)GetValue(PagedSourceProperty);

    public int PageCount
    {
        get
        {
            var total = Source is IPagedCollectionView paged ? paged.TotalItemCount : Source?.Cast<object>().Count() ?? 0;
            return PageSize > 0 ? Math.Max(1, (total + PageSize - 1) / PageSize) : 1;
        }
    }

    private Button CreateButton(string text, Action action)
    {
        var button = new Button { Content = text, MinWidth = 28, Margin = new Thickness(2, 0, 2, 0) };
        button.Click += (_, _) => action();
        return button;
    }

    private void MoveTo(int pageIndex)
    {
        pageIndex = Math.Max(0, Math.Min(pageIndex, PageCount - 1));
        if (Source is IPagedCollectionView paged)
        {
            if (pageIndex != paged.PageIndex)
            {
                paged.MoveToPage(pageIndex);
            }

            SetPageIndex(paged.PageIndex);
        }
        else
        {
            SetPageIndex(pageIndex);
        }

        ShowPage();
    }

    private void SetPageIndex(int pageIndex)
    {
        _moving = true;
        try
        {
            PageIndex = pageIndex;
        }
        finally
        {
            _moving = false;
        }
    }

    private void ShowPage()
    {
        if (Source is not IPagedCollectionView)
        {
            _page.Clear();
            var items = Source?.Cast<object>() ?? Enumerable.Empty<object>();
            if (PageSize > 0)
            {
                items = items.Skip(PageIndex * PageSize).Take(PageSize);
            }

            foreach (var item in items.ToList())
            {
                _page.Add(item);
            }
        }

        _pageText.Text = $"Page {PageIndex + 1} of {PageCount}";
    }

    private void OnSourceItemsChanged(object? sender, EventArgs e)
    {
        if (Source is IPagedCollectionView paged)
        {
            SetPageIndex(paged.PageIndex);
        }
        else if (PageIndex > PageCount - 1)
        {
            SetPageIndex(PageCount - 1);
        }

        ShowPage();
    }

    private void OnSourcePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnSourceItemsChanged(sender, e);
    }

    private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var pager = (RadDataPager)d;
        if (e.OldValue is INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= pager.OnSourceItemsChanged;
        }

        if (e.OldValue is INotifyPropertyChanged oldNotifier)
        {
            oldNotifier.PropertyChanged -= pager.OnSourcePropertyChanged;
        }

        if (e.NewValue is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += pager.OnSourceItemsChanged;
        }

        if (e.NewValue is INotifyPropertyChanged newNotifier && e.NewValue is IPagedCollectionView)
        {
            newNotifier.PropertyChanged += pager.OnSourcePropertyChanged;
        }

        if (e.NewValue is IPagedCollectionView paged)
        {
            if (pager.PageSize > 0)
            {
                paged.PageSize = pager.PageSize;
            }

            pager.SetValue(PagedSourcePropertyKey, e.NewValue);
            pager.SetPageIndex(paged.PageIndex);
        }
        else
        {
            pager.SetValue(PagedSourcePropertyKey, pager._page);
            pager.SetPageIndex(0);
        }

        pager.ShowPage();
    }

    private static void OnPageSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var pager = (RadDataPager)d;
        if (pager.Source is IPagedCollectionView paged && (int)e.NewValue > 0)
        {
            paged.PageSize = (int)e.NewValue;
            pager.SetPageIndex(paged.PageIndex);
        }
        else
        {
            pager.SetPageIndex(0);
        }

        pager.ShowPage();
    }

    private static void OnPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var pager = (RadDataPager)d;
        if (!pager._moving)
        {
            pager.MoveTo((int)e.NewValue);
        }
    }
}
