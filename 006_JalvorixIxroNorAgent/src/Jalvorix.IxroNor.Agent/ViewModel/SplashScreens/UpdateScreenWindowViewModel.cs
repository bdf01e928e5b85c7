/*
 * Adds an integer Progress with change notification to the splash view model, alongside its State.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.SplashScreens
{
    public class UpdateScreenWindowViewModel : SplashScreenWindowViewModel
    {
        private int _progress;

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged();
            }
        }
    }
}
