/*
 * Backs a Telerik pager with a collection that holds only the items set from outside, while counts
 * and page index are kept separately. A page move first raises PageChanging, which handlers may
 * cancel, and then stores the new index. It then calls the refresh action supplied at
 * construction, which is expected to load the new page through SetItems, and finally raises
 * PageChanged. SetItems and ClearItems replace the contents and raise a Reset change so bound
 * controls re-enumerate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Telerik.Windows.Data;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public class CallHistoryPagedCollectionView: IEnumerable, IPagedCollectionView, INotifyPropertyChanged, INotifyCollectionChanged
{
    public event EventHandler<EventArgs> PageChanged;

    public event EventHandler<PageChangingEventArgs> PageChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    private int _pageIndex;

    private bool _isPageChanging;

    /// <summary>
    /// Backs both ItemCount and TotalItemCount, so setting either changes both values.
    /// </summary>
    private int _totalCount;

    private int _pageSize = 25;

    private List<object> _itemsSource = new List<object>();

    /// <summary>
    /// Invoked on every completed page move, including the one triggered by a PageSize change.
    /// </summary>
    private readonly Action _refreshAction;

    public CallHistoryPagedCollectionView(Action refreshAction)
    {
        _refreshAction = refreshAction;
    }
        
    // if there is no server-side query for getting the number of result items,
    // this method will always return true
    public bool CanChangePage => true;

    public bool IsPageChanging
    {
        get => _isPageChanging;
        private set
        {
            if (_isPageChanging != value)
            {
                _isPageChanging = value;
                OnPropertyChanged(nameof(IsPageChanging));
            }
        }
    }

    /// <summary>
    /// Shares storage with TotalItemCount but raises only its own property name.
    /// </summary>
    public int ItemCount
    {
        get => _totalCount;
        set
        {
            _totalCount = value;
            OnPropertyChanged(nameof(ItemCount));
        }
    }

    public bool MoveToFirstPage() => MoveToPage(0);

    /// <summary>
    /// Integer division gives the last index: 51 items at 25 per page gives 50 / 25 = 2. With 0
    /// items, -1 / 25 truncates to 0.
    /// </summary>
    public bool MoveToLastPage() => MoveToPage((TotalItemCount - 1) / PageSize);

    public bool MoveToNextPage() => MoveToPage(PageIndex + 1);

    /// <summary>
    /// Returns false only when a PageChanging handler cancels and the target is not -1. Otherwise
    /// it stores the index, notifies, runs the refresh action and returns true.
    /// </summary>
    public bool MoveToPage(int pageIndex)
    {
        // if we change this logic here we may use this call to query the server
        // (if we don't know all the items at the beginning)
        if (OnPageChanging(pageIndex) && pageIndex != -1) return false;

        // IsPageChanging is true only while the index is assigned, so listeners see true and then
        // false.
        IsPageChanging = true;
        _pageIndex = pageIndex;
        IsPageChanging = false;

        OnPropertyChanged(nameof(PageIndex));
        OnPropertyChanged(nameof(ItemCount));
        OnPageChanged();
        return true;
    }

    public bool MoveToPreviousPage() => MoveToPage(PageIndex - 1);

    public int PageIndex
    {
        get { return _pageIndex; }
    }

    public int PageSize
    {
        get => _pageSize;
        set
        {
            // A zero size is ignored without error, while negative sizes throw.
            if (value == 0)
            {
                return;
            }

            if (value < 1) throw new ArgumentOutOfRangeException("value", "The PageSize should be positive.");

            if (_pageSize != value)
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
                OnPropertyChanged(nameof(ItemCount));
                // A new size changes which items each page holds, so the view returns to page 0,
                // which also runs the refresh action.
                MoveToFirstPage();
            }
        }
    }

    public int TotalItemCount
    {
        get => _totalCount;
        set
        {
            _totalCount = value;
            OnPropertyChanged(nameof(TotalItemCount));
        }
    }

    /// <summary>
    /// Replaces the items with the current page and records the total across all pages. The long
    /// total is narrowed to int.
    /// </summary>
    public void SetItems(List<object> items, long total)
    {
        _itemsSource.Clear();
        _itemsSource.AddRange(items);
        TotalItemCount = (int)total;
        ItemCount = (int)total;

        OnCollectionChanged();
    }

    /// <summary>
    /// Empties the items and resets both counts to 0, raising Reset so bound views clear.
    /// </summary>
    public void ClearItems()
    {
        _itemsSource?.Clear();
        TotalItemCount = 0;
        ItemCount = 0;

        OnCollectionChanged();
    }

    public IEnumerator GetEnumerator() => _itemsSource.GetEnumerator();

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
        PropertyChanged?.Invoke(this, e);
    }

    private bool OnPageChanging(int newPageIndex)
    {
        PageChangingEventArgs e = new PageChangingEventArgs(newPageIndex);
        PageChanging?.Invoke(this, e);
        // Cancel reflects whatever the PageChanging handlers set, and defaults to false when there
        // are none.
        return e.Cancel;
    }

    private void OnPageChanged()
    {
        _refreshAction?.Invoke();

        EventArgs e = EventArgs.Empty;
        PageChanged?.Invoke(this, e);
    }

    private void OnCollectionChanged()
    {
        NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
        CollectionChanged?.Invoke(this, e);
    }
}
