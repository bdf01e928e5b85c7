/*
 * Holds a rules address for a view, starting at "about:blank", and raises a change notification
 * whenever it is replaced.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class IssueRulesFieldControlViewModel : ViewModelBase
    {
        private string _rules = "about:blank";
        public string Rules
        {
            get => _rules;
            set
            {
                _rules = value;
                OnPropertyChanged(nameof(Rules));
            }
        }
    }
}
