// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): a collection that shows one page of its items at a time
// (RadDataPager moves it between pages).
namespace Telerik.Windows.Data;

public interface IPagedCollectionView
{
    event EventHandler<EventArgs> PageChanged;

    event EventHandler<PageChangingEventArgs> PageChanging;

    bool CanChangePage { get; }

    bool IsPageChanging { get; }

    int ItemCount { get; }

    int PageIndex { get; }

    int PageSize { get; set; }

    int TotalItemCount { get; }

    bool MoveToFirstPage();

    bool MoveToLastPage();

    bool MoveToNextPage();

    bool MoveToPreviousPage();

    bool MoveToPage(int pageIndex);
}
