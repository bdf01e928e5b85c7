/*
 * Connects the control to a BaseRevenueControlViewModel data context by storing itself in the view
 * model's UserControl, and enables RevenueControlButton only while a data context is set. On load
 * it caches the hosting window and listens for deactivation, resizing and hiding. Any of these
 * closes the menu and action form by clearing two flags on the view model. The unload handler
 * detaches those window handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

/// <summary>
/// Interaction logic for RevenueControl.xaml
/// </summary>
public partial class RevenueControl : UserControl
{
    /// <summary>
    /// Looked up on load and kept afterwards. It stays null if the control is not yet inside a
    /// window, so a later load retries.
    /// </summary>
    private Window? _ownerWindow;

    public RevenueControl()
    {
        InitializeComponent();
        DataContextChanged += OnRevenueControlDataContextChanged;
    }

    #region event registration

    /// <summary>
    /// Runs on every context change, so switching view models registers the control with the new
    /// one.
    /// </summary>
    private void OnRevenueControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is BaseRevenueControlViewModel)
        {
            (DataContext as BaseRevenueControlViewModel)!.UserControl = this;
        }

        RevenueControlButton.IsEnabled = DataContext != null;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is BaseRevenueControlViewModel)
        {
            (DataContext as BaseRevenueControlViewModel)!.UserControl = this;
        }

        RevenueControlButton.IsEnabled = DataContext != null;

        if (_ownerWindow == null)
        {
            _ownerWindow = Window.GetWindow(this);
        }

        if (_ownerWindow != null)
        {
            // Removing before adding keeps repeated loads from attaching the same handler twice.
            _ownerWindow.Deactivated -= OnWindowDeactivated;
            _ownerWindow.Deactivated += OnWindowDeactivated;
            _ownerWindow.SizeChanged -= OnWindowSizeChanged;
            _ownerWindow.SizeChanged += OnWindowSizeChanged;
            _ownerWindow.IsVisibleChanged -= OnWindowIsVisibleChanged;
            _ownerWindow.IsVisibleChanged += OnWindowIsVisibleChanged;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (_ownerWindow == null)
        {
            return;
        }

        _ownerWindow.Deactivated -= OnWindowDeactivated;
        _ownerWindow.SizeChanged -= OnWindowSizeChanged;
        _ownerWindow.IsVisibleChanged -= OnWindowIsVisibleChanged;
    }

    private void OnWindowDeactivated(object? sender, EventArgs e)
    {
        CloseRevenuePanels();
    }

    private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        CloseRevenuePanels();
    }

    private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only hiding closes the panels; becoming visible again does nothing.
        if (e.NewValue is bool isVisible && !isVisible)
        {
            CloseRevenuePanels();
        }
    }

    private void CloseRevenuePanels()
    {
        // Does nothing when the data context is null or of another type.
        if (DataContext is not BaseRevenueControlViewModel revenueControlViewModel)
        {
            return;
        }

        revenueControlViewModel.IsRCMenuOpened = false;
        revenueControlViewModel.IsRCActionFormOpened = false;
    }
    #endregion
}
