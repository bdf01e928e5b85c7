/*
 * Holds a From/To date range that is either derived from a preset time frame or edited by hand.
 * Choosing a preset computes both dates from the current local time and raises Changed once.
 * Editing either date switches the preset to Custom, re-checks the order and raises Changed. The
 * _isUpdating flag keeps UpdateRange's own writes to From and To from counting as user edits.
 * IsError flags a range whose start is after its end.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

public class ParkingBaseTimeRangeFilter: INotifyPropertyChanged
{
    private readonly ITimeProvider _timeProvider;
    private bool _isUpdating;
    
    private DateTime _from;
    /// <summary>
    /// Raised once per user-visible change, either a preset choice or a manual edit, for
    /// subscribers that re-run a query.
    /// </summary>
    public event Action Changed;
    public DateTime From
    {
        get => _from;
        set
        {
            _from = value;
            OnPropertyChanged();
            OnEdited();
        }
    }

    private DateTime _to;
    public DateTime To
    {
        get => _to;
        set
        {
            _to = value;
            OnPropertyChanged();
            OnEdited();
        }
    }
    
    private FilterTimeFrame _selectedTimeFrame;

    /// <summary>
    /// Setting the preset recomputes the range and notifies. During an UpdateRange pass it only
    /// raises the property notification.
    /// </summary>
    public FilterTimeFrame SelectedTimeFrame
    {
        get => _selectedTimeFrame;
        set
        {
            _selectedTimeFrame = value;
            OnPropertyChanged();

            if (!_isUpdating)
            {
                UpdateRange();
                Changed?.Invoke();
            }
        }
    }

    /// <summary>
    /// Applies a preset and recomputes the range without raising Changed, so subscribers are not
    /// notified.
    /// </summary>
    public void Reset(FilterTimeFrame timeFrame)
    {
        _selectedTimeFrame = timeFrame;
        OnPropertyChanged(nameof(SelectedTimeFrame));
        UpdateRange();
    }

    /// <summary>
    /// Any direct edit marks the range as Custom. The backing field is written so the preset
    /// setter's own recomputation does not run.
    /// </summary>
    private void OnEdited()
    {
        if (_isUpdating)
        {
            return;
        }

        _selectedTimeFrame = FilterTimeFrame.Custom;
        OnPropertyChanged(nameof(SelectedTimeFrame));
        IsError = From > To;
        Changed?.Invoke();
    }

    public ParkingBaseTimeRangeFilter(ITimeProvider timeProvider, FilterTimeFrame initialTimeFrame)
    {
        _timeProvider = timeProvider;
        _selectedTimeFrame = initialTimeFrame;
        UpdateRange(); 
    }

    private void UpdateRange()
    {
        // A frame with no derived range, which GetTimeRange reports as null, leaves From and To
        // unchanged.
        var range = SelectedTimeFrame.GetTimeRange(_timeProvider.Now.LocalDateTime);

        if (range is null)
        {
            return;
        }

        // Suppresses OnEdited for the two writes below, so the chosen preset is not overwritten
        // with Custom.
        _isUpdating = true;

        try
        {
            From = range.Value.FromDate;
            To = range.Value.ToDate;
        }
        finally
        {
            _isUpdating = false;
        }

        // Checked after the writes because OnEdited was skipped for them.
        IsError = From > To;
    }

    private bool _isError;
    public bool IsError
    {
        get => _isError;
        // Notifies only on an actual change.
        private set
        {
            if (_isError == value)
                return;
            _isError = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }   
}
