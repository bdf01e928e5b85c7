/*
 * Splash window whose status text comes from a fixed map of splash states to messages. The chosen
 * message is written to the view model's State property, which the window's bindings read through
 * the data context.
 */
using System.Collections.Generic;
using System.Windows;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.ViewModel.SplashScreens;

namespace Jalvorix.IxroNor.Agent.View.SplashScreens;

public partial class SplashScreenWindow
{
    private readonly SplashScreenWindowViewModel _model;
    /// <summary>
    /// The map holds eight states, and SetStatus with any other enum value throws
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<SplashScreenState, string> _states = new Dictionary<SplashScreenState, string>
    {
        {SplashScreenState.Loading, "Loading resources..."},
        {SplashScreenState.Initializing, "Initialize application..."},
        {SplashScreenState.Authorizing, "Authorizing in services..."},
        {SplashScreenState.Connecting, "Connecting to server..."},
        {SplashScreenState.CheckForUpdates, "Check for updates..."},
        {SplashScreenState.DownloadingUpdates, "Downloading updates..."},
        {SplashScreenState.Updating, "Updating application..."},
        {SplashScreenState.DependenciesInstalling, "Dependencies installing..."}
    };

    public SplashScreenWindow(SplashScreenWindowViewModel model)
    {
        InitializeComponent();

        _model = model;
        DataContext = _model;
        // The data context is set after InitializeComponent, and then the loading message is shown
        // at once.
        _model.State = _states[SplashScreenState.Loading];
    }

    public void SetStatus(SplashScreenState splashScreenState)
    {
        // For example, SetStatus(SplashScreenState.Updating) sets State to "Updating
        // application...".
        _model.State = _states[splashScreenState];
    }
}
