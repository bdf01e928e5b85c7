// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): a RadGridView column showing one member of the row
// (DataMemberBinding); drives a WPF DataGridTextColumn (or a template column when a CellTemplate is given), sorts
// by that member and reports the sort direction the user chose as SortingState.
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls;

public class GridViewDataColumn : GridViewColumn
{
    private Binding? _dataMemberBinding;

    public Binding? DataMemberBinding
    {
        get => _dataMemberBinding;
        set
        {
            _dataMemberBinding = value;
            switch (ExistingColumn)
            {
                case DataGridTextColumn textColumn:
                    textColumn.Binding = value;
                    textColumn.SortMemberPath = value?.Path?.Path;
                    break;
                case DataGridColumn column:
                    column.SortMemberPath = value?.Path?.Path;
                    break;
            }
        }
    }

    public bool IsSearchable { get; set; }

    public SortingState SortingState
    {
        get => DataGridColumn.SortDirection switch
        {
            ListSortDirection.Ascending => SortingState.Ascending,
            ListSortDirection.Descending => SortingState.Descending,
            _ => SortingState.None
        };
        set => DataGridColumn.SortDirection = value switch
        {
            SortingState.Ascending => ListSortDirection.Ascending,
            SortingState.Descending => ListSortDirection.Descending,
            _ => null
        };
    }

    private DataGridColumn? ExistingColumn { get; set; }

    protected override DataGridColumn CreateDataGridColumn()
    {
        DataGridColumn column = CellTemplate != null
            ? new DataGridTemplateColumn { CellTemplate = CellTemplate }
            : new DataGridTextColumn { Binding = _dataMemberBinding, IsReadOnly = true };
        column.SortMemberPath = _dataMemberBinding?.Path?.Path;
        ExistingColumn = column;
        return column;
    }

    internal override object? GetCellValue(object item)
    {
        var path = _dataMemberBinding?.Path?.Path;
        if (string.IsNullOrEmpty(path) || path == ".")
        {
            return item;
        }

        object? value = item;
        foreach (var name in path.Split('.'))
        {
            if (value == null)
            {
                return null;
            }

            value = TypeDescriptor.GetProperties(value)[name]?.GetValue(value);
        }

        return value;
    }
}
