/*
 * Splash window with determinate progress. The inherited progress bar's value is bound to the
 * update view model's Progress property, and Progress(int) sets that property.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Jalvorix.IxroNor.Agent.ViewModel.SplashScreens;

namespace Jalvorix.IxroNor.Agent.View.SplashScreens;

public class UpdateScreenWindow : SplashScreenWindow
{
    private readonly UpdateScreenWindowViewModel _model;

    public UpdateScreenWindow(UpdateScreenWindowViewModel model)
        : base(model)
    {
        _model = model;
        // The bar is switched off indeterminate mode so that the bound Progress values are shown.
        ProgressBarControl.IsIndeterminate = false;
        var progressBinding = new Binding("Progress")
        {
            Source = _model
        };

        ProgressBarControl.SetBinding(ProgressBar.ValueProperty, progressBinding);
    }

    public void Progress(int progress)
    {
        _model.Progress = progress;
    }
}
