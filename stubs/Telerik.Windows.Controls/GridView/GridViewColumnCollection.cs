// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the columns of a RadGridView. Whatever is in this
// collection is what the WPF DataGrid underneath shows, in the same order.
using System.Collections.ObjectModel;

namespace Telerik.Windows.Controls;

public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
{
    private readonly RadGridView _owner;

    internal GridViewColumnCollection(RadGridView owner)
    {
        _owner = owner;
    }

    public void AddRange(IEnumerable<GridViewColumn> columns)
    {
        foreach (var column in columns.ToList())
        {
            Add(column);
        }
    }

    protected override void InsertItem(int index, GridViewColumn item)
    {
        item.Owner = _owner;
        base.InsertItem(index, item);
        _owner.SyncColumns();
    }

    protected override void SetItem(int index, GridViewColumn item)
    {
        Release(this[index]);
        item.Owner = _owner;
        base.SetItem(index, item);
        _owner.SyncColumns();
    }

    protected override void RemoveItem(int index)
    {
        Release(this[index]);
        base.RemoveItem(index);
        _owner.SyncColumns();
    }

    protected override void ClearItems()
    {
        foreach (var column in this)
        {
            Release(column);
        }

        base.ClearItems();
        _owner.SyncColumns();
    }

    protected override void MoveItem(int oldIndex, int newIndex)
    {
        base.MoveItem(oldIndex, newIndex);
        _owner.SyncColumns();
    }

    private void Release(GridViewColumn column)
    {
        if (ReferenceEquals(column.Owner, _owner))
        {
            column.Owner = null;
        }
    }
}
