// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): a date-time picker, a WPF DatePicker whose
// SelectedValue (two-way by default) is the picked date; picking another day keeps the time of day of the value.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadDateTimePicker : DatePicker
{
    public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
        nameof(SelectedValue),
        typeof(DateTime?),
        typeof(RadDateTimePicker),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));

    private bool _syncing;

    public DateTime? SelectedValue
    {
        get => (DateTime?)GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }

    protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectedDateChanged(e);
        if (_syncing)
        {
            return;
        }

        _syncing = true;
        try
        {
            var date = SelectedDate;
            var previous = SelectedValue;
            SelectedValue = date is { } day && previous is { } old && day.TimeOfDay == TimeSpan.Zero
                ? day.Date + old.TimeOfDay
                : date;
        }
        finally
        {
            _syncing = false;
        }
    }

    private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var picker = (RadDateTimePicker)d;
        if (picker._syncing)
        {
            return;
        }

        picker._syncing = true;
        try
        {
            picker.SelectedDate = (DateTime?)e.NewValue;
        }
        finally
        {
            picker._syncing = false;
        }
    }
}
