/*
 * Holds a title and a message for a view to bind to; both are set in the constructor, either may
 * be null, and each later change notifies bindings.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class MessageViewModel : ViewModelBase
    {
        private string _title;
        private string _message;

        public string Title { get => _title; set { _title = value; OnPropertyChanged(nameof(Title)); } }
        public string Message { get => _message; set { _message = value; OnPropertyChanged(nameof(Message)); } }

        public MessageViewModel(string message = null, string title = null)
        {
            Message = message;
            Title = title;
        }
    }
}
