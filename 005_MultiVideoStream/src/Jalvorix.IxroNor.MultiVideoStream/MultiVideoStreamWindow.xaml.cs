/*
 * Hosts one always-on-top video window pinned near the lower right of the work area and bound to a
 * view model it owns. The view model's current video control does the real start and stop work;
 * this class wraps those calls with logging, swallows their exceptions and runs stop on its
 * dispatcher. Window height follows the view model's WindowHeight through a PropertyChanged
 * subscription that moves whenever DataContext changes. Dispose tears down subscriptions, bindings
 * and child controls, disposes the view model, and sets a flag that makes later start and stop
 * calls skip the control.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream;

public partial class MultiVideoStreamWindow : Window, IMultiVideoStreamWindow
{
    /// <summary>
    /// Distance from the work area's bottom to the window's top; with a work area 1080 high, Top
    /// becomes 700.
    /// </summary>
    private const double window_position_bottom_offset = 380;
    private readonly ILogger<MultiVideoStreamWindow> _logger;
    private MultiVideoStreamWindowViewModel _viewModel;
    private bool _disposed;

    public MultiVideoStreamWindow(ILogger<MultiVideoStreamWindow> logger, MultiVideoStreamWindowViewModel viewModel)
    {
        _logger = logger;
        InitializeComponent();

        // Hooked before DataContext is assigned, so the first change already subscribes to the
        // view model and applies its height.
        DataContextChanged += OnDataContextChanged;
        _viewModel = viewModel;
        DataContext = viewModel;

        WindowStartupLocation = WindowStartupLocation.Manual;
        // Puts the right edge flush with the work area: a 1920-wide area and a 480-wide window
        // give Left 1440.
        Left = SystemParameters.WorkArea.Width - Width;
        Top = SystemParameters.WorkArea.Height - window_position_bottom_offset;
        Topmost = true;
    }

    public void ShowWindow()
    {
        _logger.LogInformation("Showing MultiVideoStream window (camera not started yet)");
        Dispatcher.Invoke(Show);
    }

    public async Task StartCameraAsync()
    {
        _logger.LogInformation("Start MultiVideoStream video");

        // Capture the current video control outside the try so the finally block
        // can always reset IsVideoLoading, even if StartCameraAsync threw.
        var control = _viewModel?.CurrentVideoControl;
        try
        {
            if (!_disposed && control != null)
            {
                await control.StartCameraAsync();
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged, not rethrown, so callers awaiting this method complete
            // normally.
            _logger.LogError(ex, "Starting MultiVideoStream failed.");
        }
        finally
        {
            // Reset loading only if this control is still the active one.
            if (_viewModel != null && _viewModel.CurrentVideoControl == control)
            {
                _viewModel.IsVideoLoading = false;
            }
        }
    }

    public async Task StopCameraAsync(bool isClosing)
    {
        _logger.LogInformation("Stop camera video");
        try
        {
            // InvokeAsync with an async lambda yields an operation whose result is the lambda's
            // task; the first await gets that task and the second waits for the stop itself, so
            // its exceptions reach the catch below.
            await await Dispatcher.InvokeAsync(async () =>
            {
                if (!_disposed)
                {
                    if (_viewModel?.CurrentVideoControl != null)
                    {
                        await _viewModel.CurrentVideoControl.StopCameraAsync(isClosing);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Stopping camera failed.");
        }
    }

    private void DragMove(object sender, MouseButtonEventArgs e)
    {
        // Window.DragMove throws unless the left button is down, hence the check.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is INotifyPropertyChanged oldViewModel)
        {
            oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (e.NewValue is INotifyPropertyChanged newViewModel)
        {
            newViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        UpdateWindowSize();
    }

    private async void OnClosing(object sender, CancelEventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // Being async void, this handler returns at the first await, so the close goes ahead
        // without waiting for the stop.
        await StopCameraAsync(true);
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "WindowHeight")
        {
            UpdateWindowSize();
        }
    }

    private void UpdateWindowSize()
    {
        if (_viewModel != null && Height != _viewModel.WindowHeight)
        {
            Height = _viewModel.WindowHeight;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated calls harmless and tells the camera methods to leave the control
        // alone afterwards.
        if (!_disposed)
        {
            if (disposing)
            {
                DataContextChanged -= OnDataContextChanged;

                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                    _viewModel.Dispose(); // dispose the owned VM
                    _viewModel = null;
                }

                BindingOperations.ClearAllBindings(this);
                DataContext = null;

                // Detaching these children removes the preview list and video control from the
                // window's visual tree.
                GridPanel.Children.Remove(PreviewList);
                VideoControlContainer.Child = null;
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    void IMultiVideoStreamWindow.Close()
    {
        // Reaches Window.Close through the interface; the service catches an
        // InvalidOperationException from this call.
        base.Close();
    }
}
