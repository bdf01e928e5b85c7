/*
 * Fetches the DataContext of a window or user control as a given ViewModelBase subtype, throwing
 * InvalidCastException when it is null or of another type; ShowActivated shows a window and then
 * activates it so it also takes focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.Helpers;

public static class WindowExtensions
{
    public static T GetViewModel<T>(this Window window) where T: ViewModelBase
    {
        if (window.DataContext is not T dataContext)
        {
            throw new InvalidCastException("Invalid view model cast cast");
        }

        return dataContext;
    }

    public static T GetViewModel<T>(this UserControl userControl) where T: ViewModelBase
    {
        if (userControl.DataContext is not T dataContext)
        {
            throw new InvalidCastException("Invalid view model cast cast");
        }

        return dataContext;
    }

    public static void ShowActivated(this Window window)
    {
        window.Show();
        window.Activate();
    }
}
