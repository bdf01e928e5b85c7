/*
 * Collects support notes and an audio quality rating, publishes them through
 * SupportFieldsCompletedEvent on save, and resets to defaults on close. CanHear and AudioQuality
 * are kept in step with each other: a quality of 0 means the caller cannot hear, and turning
 * hearing back on restores quality 5.
 */
using Prism.Events;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.View.Dialogs;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class SupportDialogViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;

        private string _notes = "";

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; OnPropertyChanged(nameof(Notes)); }
        }

        private int _audioQuality = 5;
        public int AudioQuality
        {
            get { return _audioQuality; }
            set
            {
                // Setting 0 while CanHear is true makes CanHear false, and that setter sets
                // AudioQuality to 0 through a nested call. The nested call finds CanHear already
                // false, so the recursion stops after one level.
                if (value == 0 && CanHear is true) CanHear = false;
                if (value != 0 && CanHear is false) CanHear = true;
                _audioQuality = value;
                OnPropertyChanged(nameof(AudioQuality));
            }
        }

        private bool _canHear = true;
        public bool CanHear
        {
            get { return _canHear; }
            set
            {
                _canHear = value;
                // Re-enabling hearing from a quality of 0 brings back the default of 5, while any
                // nonzero quality already set is left alone.
                if (value is true && AudioQuality == 0)
                    AudioQuality = 5;
                if (value is false && AudioQuality != 0)
                    AudioQuality = 0;
                OnPropertyChanged(nameof(CanHear));
            }
        }

        public SupportDialogViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public ICommand SaveCommand => new ErrorHandlingDelegateCommand<SupportDialog>((d) =>
        {
            // Publishes the current values. Close then resets them, so subscribers must read the
            // event args rather than this view model.
            _eventAggregator.GetEvent<SupportFieldsCompletedEvent>().Publish(new SupportFieldsCompletedEventArgs() { Notes = Notes, AudioQuality = AudioQuality });
            CloseCommand.Execute(d);
        });

        public override ICommand CloseCommand => new ErrorHandlingDelegateCommand<SupportDialog>((d) =>
        {
            SetDefaults();
            base.CloseCommand.Execute(d);
        });

        private void SetDefaults()
        {
            Notes = string.Empty;
            // CanHear is not set directly. Setting the quality to 5 turns CanHear back on through
            // the AudioQuality setter if it was off.
            AudioQuality = 5;
        }
    }
}
