// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the filter of one RadGridView column. A column
// filter holds one operator/value condition (FieldFilter.Filter1); while it is active the grid shows only the rows
// whose value in that column meets it. Changes apply at once, or on ResumeNotifications when suspended.
using System.Collections;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView;

public interface IColumnFilterDescriptor
{
    bool IsActive { get; }

    FieldFilterDescriptor FieldFilter { get; }

    void SuspendNotifications();

    void ResumeNotifications();
}

public class FieldFilterDescriptor
{
    internal FieldFilterDescriptor(Action changed)
    {
        Filter1 = new OperatorValueFilterDescriptor(changed);
    }

    public OperatorValueFilterDescriptor Filter1 { get; }

    public void Clear()
    {
        Filter1.Reset();
    }
}

public class OperatorValueFilterDescriptor
{
    private readonly Action _changed;
    private FilterOperator _operator = FilterOperator.IsEqualTo;
    private object? _value;

    internal OperatorValueFilterDescriptor(Action changed)
    {
        _changed = changed;
    }

    public FilterOperator Operator
    {
        get => _operator;
        set
        {
            _operator = value;
            _changed();
        }
    }

    public object? Value
    {
        get => _value;
        set
        {
            _value = value;
            _changed();
        }
    }

    public bool IsActive => _value != null || _operator is FilterOperator.IsNull or FilterOperator.IsNotNull
        or FilterOperator.IsEmpty or FilterOperator.IsNotEmpty;

    internal void Reset()
    {
        _operator = FilterOperator.IsEqualTo;
        _value = null;
        _changed();
    }

    internal bool Passes(object? cellValue)
    {
        var text = cellValue?.ToString() ?? string.Empty;
        var filterText = _value?.ToString() ?? string.Empty;
        return _operator switch
        {
            FilterOperator.IsEqualTo => AreEqual(cellValue),
            FilterOperator.IsNotEqualTo => !AreEqual(cellValue),
            FilterOperator.IsNull => cellValue == null,
            FilterOperator.IsNotNull => cellValue != null,
            FilterOperator.IsEmpty => text.Length == 0,
            FilterOperator.IsNotEmpty => text.Length != 0,
            FilterOperator.StartsWith => text.StartsWith(filterText, StringComparison.OrdinalIgnoreCase),
            FilterOperator.EndsWith => text.EndsWith(filterText, StringComparison.OrdinalIgnoreCase),
            FilterOperator.Contains => text.Contains(filterText, StringComparison.OrdinalIgnoreCase),
            FilterOperator.DoesNotContain => !text.Contains(filterText, StringComparison.OrdinalIgnoreCase),
            FilterOperator.IsLessThan => Compare(cellValue) < 0,
            FilterOperator.IsLessThanOrEqualTo => Compare(cellValue) <= 0,
            FilterOperator.IsGreaterThan => Compare(cellValue) > 0,
            FilterOperator.IsGreaterThanOrEqualTo => Compare(cellValue) >= 0,
            _ => true
        };
    }

    private bool AreEqual(object? cellValue)
    {
        return Equals(cellValue, _value)
            || string.Equals(cellValue?.ToString(), _value?.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    private int Compare(object? cellValue)
    {
        if (cellValue == null || _value == null)
        {
            return Comparer.Default.Compare(cellValue, _value);
        }

        try
        {
            var type = Nullable.GetUnderlyingType(cellValue.GetType()) ?? cellValue.GetType();
            var filterValue = _value.GetType() == type ? _value : Convert.ChangeType(_value, type);
            return Comparer.Default.Compare(cellValue, filterValue);
        }
        catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            return string.Compare(cellValue.ToString(), _value.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}

internal class ColumnFilterDescriptor : IColumnFilterDescriptor
{
    private readonly GridViewColumn _column;
    private int _suspended;
    private bool _pending;

    public ColumnFilterDescriptor(GridViewColumn column)
    {
        _column = column;
        FieldFilter = new FieldFilterDescriptor(OnChanged);
    }

    public bool IsActive => FieldFilter.Filter1.IsActive;

    public FieldFilterDescriptor FieldFilter { get; }

    public void SuspendNotifications()
    {
        _suspended++;
    }

    public void ResumeNotifications()
    {
        if (_suspended > 0)
        {
            _suspended--;
        }

        if (_suspended == 0 && _pending)
        {
            _pending = false;
            _column.Owner?.ApplyColumnFilters();
        }
    }

    internal bool Passes(object item) => !IsActive || FieldFilter.Filter1.Passes(_column.GetCellValue(item));

    private void OnChanged()
    {
        if (_suspended > 0)
        {
            _pending = true;
            return;
        }

        _column.Owner?.ApplyColumnFilters();
    }
}
