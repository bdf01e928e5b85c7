// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): the arguments of IPagedCollectionView.PageChanging; a
// handler sets Cancel to keep the current page.
using System.ComponentModel;

namespace Telerik.Windows.Data;

public class PageChangingEventArgs : CancelEventArgs
{
    public PageChangingEventArgs(int newPageIndex)
    {
        NewPageIndex = newPageIndex;
    }

    public int NewPageIndex { get; }
}
