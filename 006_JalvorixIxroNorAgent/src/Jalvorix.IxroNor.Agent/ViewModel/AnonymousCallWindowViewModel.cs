/*
 * Drives a window where the agent writes notes for a call, or for a simulated call when none is
 * given. Load stores the call, marks the agent unavailable when there is no call, and subscribes
 * to call-ended events so the end time is copied onto the stored call. Saving needs non-empty
 * notes, stamps the wrap-up time, publishes the notes as an incident field with the call, and then
 * runs the close command. Closing clears the notes, sets the agent available again, drops the
 * subscription and forgets the call.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Enums;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class AnonymousCallWindowViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _timeProvider;
        private SubscriptionToken _callEnded;

        private Call _call;
        private string _notes;

        private readonly ChangePresenceEvent _changePresence;
        /// <summary>
        /// Reused across saves; each save overwrites its Value with the current notes before
        /// publishing.
        /// </summary>
        private readonly Field _notesField = new Field {FieldName = "cNotes"};

        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                OnPropertyChanged("Notes");
            }
        }

        public AnonymousCallWindowViewModel(IEventAggregator eventAggregator, ITimeProvider timeProvider)
        {
            _eventAggregator = eventAggregator;
            _timeProvider = timeProvider;
            _changePresence = _eventAggregator.GetEvent<ChangePresenceEvent>();
        }

        public void Load(Call call = null)
        {
            _call = call;
            if (_call == null)
                _changePresence.Publish(AgentPresence.SetPresence(Presence.UnAvailableOther,
                    "Anonymous call simulation"));
            // The token is kept so CloseCommand can unsubscribe; ended events that arrive while no
            // call is held are ignored.
            _callEnded = _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(callEnded =>
            {
                if (_call == null) return;
                _call.Ended = callEnded.Ended;
            });
        }

        public ICommand SaveCommand =>
            new ErrorHandlingDelegateCommand<Window>(
                win =>
                {
                    // Both null and empty notes stop the save here and show an error, so nothing
                    // is published.
                    if (string.IsNullOrEmpty(Notes))
                    {
                        ErrorMessage = "Notes are required";
                        IsError = true;
                        return;
                    }

                    _notesField.Value = _notes;
                    // With no call, which is the simulation case, the incident is still published,
                    // with a null Call.
                    if (_call!=null) _call.WrappedUp = _timeProvider.Now.LocalDateTime;
                    _eventAggregator.GetEvent<IncidentEvent>().Publish(new IncidentEventArgs
                    {
                        Call = _call,
                        Incident = new SaveIncidentRequest {Fields = new[] {_notesField}}
                    });
                    CloseCommand.Execute(win);
                });

        public override ICommand CloseCommand =>
            new ErrorHandlingDelegateCommand<Window>(
                win =>
                {
                    Notes = "";
                    _changePresence.Publish(AgentPresence.SetPresence(Presence.Available, "Available"));
                    // The subscription is dropped before the call is cleared, so a late ended
                    // event cannot reach a call that was just forgotten.
                    _eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(_callEnded);
                    _call = null;
                    base.CloseCommand.Execute(win);
                },_ => _call==null);
    }
}
