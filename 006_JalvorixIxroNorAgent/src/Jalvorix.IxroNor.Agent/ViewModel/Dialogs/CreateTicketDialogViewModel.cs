/*
 * Collects a title, a description and a status for a new ticket, checks them when save runs, and
 * publishes a Ticket through the event aggregator. The title and description error flags change
 * only on save or close, so their messages appear after the first save attempt rather than while
 * typing. Closing resets every field, flag and the status list before the base close runs, whether
 * it follows a successful save or is called directly. StatusList is cleared here but never filled
 * in this class.
 */
using Prism.Events;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.View.Dialogs;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class CreateTicketDialogViewModel : ViewModelBase
    {
        #region Properties

        private readonly IEventAggregator _eventAggregator;
        
        public ObservableCollection<TicketStatus> StatusList { get; } = new ObservableCollection<TicketStatus>();

        public string RequiredFieldErrorMessage => "Field is required";
        /// <summary>
        /// Bound error text is the required-field message while the flag is set and empty
        /// otherwise. The flag setters raise change for these derived properties, since they have
        /// no setters of their own.
        /// </summary>
        public string TitleErrorMessage => IsTitleEmpty ? RequiredFieldErrorMessage : string.Empty;
        public string DescriptionErrorMessage => IsDescriptionEmpty ? RequiredFieldErrorMessage : string.Empty;

        private string _title = "";
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private TicketStatus? _selectedStatus;
        public TicketStatus? SelectedStatus
        {
            get { return _selectedStatus; }
            set 
            { 
                _selectedStatus = value;
                // Clearing the status raises its error at once, unlike title and description.
                IsStatusEmpty = value is null;
                OnPropertyChanged(nameof(SelectedStatus));
            }
        }

        private string _description = "";
        public string Description 
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private bool _isTitleEmpty;
        public bool IsTitleEmpty
        {
            get { return _isTitleEmpty; }
            set { _isTitleEmpty = value;
                OnPropertyChanged(nameof(IsTitleEmpty));
                OnPropertyChanged(nameof(TitleErrorMessage));
            }
        }

        private bool _isDescriptionEmpty;
        public bool IsDescriptionEmpty 
        {
            get { return _isDescriptionEmpty; }
            set { _isDescriptionEmpty = value;
                OnPropertyChanged(nameof(IsDescriptionEmpty));
                OnPropertyChanged(nameof(DescriptionErrorMessage));
            } 
        }

        private bool _isStatusEmpty;
        public bool IsStatusEmpty
        {
            get { return _isStatusEmpty; }
            set { _isStatusEmpty = value;
                OnPropertyChanged(nameof(IsStatusEmpty));
            }
        }

        #endregion

        public CreateTicketDialogViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public ICommand SaveCommand => new ErrorHandlingDelegateCommand<CreateTicketDialog>((win) =>
        {
            // Whitespace-only text counts as empty.
            IsTitleEmpty = string.IsNullOrWhiteSpace(Title);
            IsDescriptionEmpty = string.IsNullOrWhiteSpace(Description);
            // Repeated here because the setter never runs if no status was ever picked, which
            // leaves the flag false.
            IsStatusEmpty = SelectedStatus is null;

            // All three flags are set before returning, so every missing field shows its error
            // together.
            if (IsTitleEmpty || IsDescriptionEmpty || IsStatusEmpty)
            {
                return;
            }

            // Validation has already ensured a status is set, so the 0 fallback for StatusId is
            // not reached from this path.
            var ticket = new Ticket
            {
                Title = Title,
                Description = Description,
                StatusId = SelectedStatus?.Id ?? 0
            };

            // Subscribers receive the ticket. This view model neither waits for nor sees what they
            // do with it.
            _eventAggregator.GetEvent<CreateTicketEvent>().Publish(ticket);

            // Closing through CloseCommand also clears the form for the next use.
            CloseCommand.Execute(win);
        });

        public override ICommand CloseCommand => new ErrorHandlingDelegateCommand<CreateTicketDialog>((win) =>
        {
            Title = "";
            Description = "";
            ErrorMessage = "";

            IsTitleEmpty = false;
            IsDescriptionEmpty = false;

            // Setting the status to null makes its setter raise IsStatusEmpty to true.
            SelectedStatus = null;
            // Must follow the SelectedStatus reset, or the setter above would leave the status
            // error showing.
            IsStatusEmpty = false;

            StatusList.Clear();

            base.CloseCommand.Execute(win);
        });
    }
}
