/*
 * Keeps a voice bot call transcript as a full list plus an observable, filtered view of it. Load
 * rebuilds both from the call's segments. Setting SearchString refills the view with messages
 * whose text contains the search string, ignoring case; a blank search shows every message.
 */
using Jalvorix.IxroNor.Agent.Model;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;
using System.Linq;
#nullable enable

namespace Jalvorix.IxroNor.Agent.ViewModel.UserControls
{
    public class VoiceBotTranscriptUserControlViewModel : ViewModelBase
    {


        /// <summary>
        /// Master copy that Load fills; MessageList is only ever refilled from it, so filtering
        /// before Load shows nothing.
        /// </summary>
        List<MessageInfo> _allMessagesList = new List<MessageInfo>();
        ObservableCollection<MessageInfo> _messageList = new ObservableCollection<MessageInfo>();

        public ObservableCollection<MessageInfo> MessageList
        {
            get { return _messageList; }
            set
            {
                _messageList = value;
                OnPropertyChanged(nameof(MessageList));
            }
        }

        string? _searchString;
        public string? SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                _searchString = value;

                _messageList.Clear();
                // The comparison uses the invariant culture and ignores case, so "hel" matches
                // "Hello".
                var listToAdd = string.IsNullOrWhiteSpace(_searchString)? _allMessagesList : _allMessagesList.Where(msg => msg.Message!.Contains(_searchString, System.StringComparison.InvariantCultureIgnoreCase));
                _messageList.AddRange(listToAdd);
                OnPropertyChanged(nameof(MessageList));
                OnPropertyChanged(nameof(SearchString));
            }
        }

        public string? Resolution => string.Empty;


        internal void Load(VoiceBotCallInfo voiceBotEvent)
        {
            _allMessagesList.Clear();
            _messageList.Clear();
            if (voiceBotEvent.CallSegments != null)
            {
                for (int i = 0; i < voiceBotEvent.CallSegments.Length; i++)
                {
                    // Only the first segment gets IsFirst, and every message carries the same call
                    // start time, formatted as month/day/year with hour, minute and AM/PM; null
                    // CallSegments leaves both lists empty.
                    _allMessagesList.Add(new MessageInfo(voiceBotEvent.CallSegments[i]) { IsFirst = i == 0, StartTime = voiceBotEvent.Started.ToString("MM/dd/yy HH:mm tt") });
                }
            }
            _messageList.AddRange(_allMessagesList);

            OnPropertyChanged(nameof(MessageList));
            OnPropertyChanged(nameof(Resolution));
        }
    }
}
