/*
 * Holds the address shown by a browser control, starting at about:blank and raising change
 * notification on each set, plus user name and password values that raise none.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class BrowserUserControlViewModel : ViewModelBase
    {
        private string _source = "about:blank";
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                OnPropertyChanged(nameof(Source));
            }
        }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
