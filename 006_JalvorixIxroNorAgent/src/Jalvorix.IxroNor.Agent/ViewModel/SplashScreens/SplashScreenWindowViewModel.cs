/*
 * Exposes the splash window's state as a string, starting as the Loading enum member's name, and
 * notifies on every set.
 */
using Jalvorix.IxroNor.Agent.Model.Enums;

namespace Jalvorix.IxroNor.Agent.ViewModel.SplashScreens
{
    public class SplashScreenWindowViewModel : ViewModelBase
    {
        private string _state = SplashScreenState.Loading.ToString();
        public string State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged();
            }
        }
    }
}
