/*
 * A user control for previews with a dispose pattern that detaches its bindings and `DataContext`
 * once. It also drops the view model reference this control held.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvorix.IxroNor.MultiVideoStream.Views;

/// <summary>
/// Interaction logic for PreviewControl.xaml
/// </summary>
public partial class PreviewControl : UserControl,IDisposable
{
    private bool _disposed;

    public PreviewControl()
    {
        InitializeComponent();
    }
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // The `_disposed` flag makes repeated `Dispose` calls do nothing.
            if (disposing)
            {
                BindingOperations.ClearAllBindings(this);
                DataContext = null;
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
