// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): ViewModelBase, the base of the view-models, raising
// PropertyChanged and disposing through the overridable Dispose(bool).
using System.ComponentModel;

namespace Telerik.Windows.Controls;

public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        OnPropertyChanged(propertyName);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
