/*
 * Collects per-conference voice bot call data from streamed events and lets the agent pick up and
 * act on the call for a given caller. HandleEventMessage routes each event by type to a handler
 * that creates or updates a VoiceBotCallInfo keyed by conference id. GetVoiceBotCallInfo selects
 * the newest entry for a caller, checks through the client that the conference still exists, and
 * makes it the current call. SendDtmfAsync and IsConferenceCall work from that current call.
 * ClearCallInfo drops the current call, its entry and any entry started over an hour ago.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.SignalR;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class VoiceBotService : IVoiceBotService
    {
        private readonly IVoiceBotClient _client;
        private readonly ILogger<VoiceBotService> _logger;
        /// <summary>
        /// Filled only in the constructor and read afterwards; an event type not listed here is
        /// logged as a warning and ignored.
        /// </summary>
        private readonly Dictionary<string, Action<VoiceBotStreamEvent>> _eventHandlers = new Dictionary<string, Action<VoiceBotStreamEvent>>();

        /// <summary>
        /// Holds one entry per conference id; the three event kinds may arrive in any order, and
        /// each one creates the entry if it is absent or merges into it otherwise.
        /// </summary>
        private readonly ConcurrentDictionary<string, VoiceBotCallInfo> _callEvents = new ConcurrentDictionary<string, VoiceBotCallInfo>();
        /// <summary>
        /// Set to the same object that is stored in _callEvents, so later in-place updates from
        /// transcript or finish events are visible through it, while a later CallerAdded replaces
        /// the stored object and leaves this reference on the old one.
        /// </summary>
        private VoiceBotCallInfo? _currentBotCallInfo;

        public VoiceBotService(IVoiceBotClient client, ILogger<VoiceBotService> logger)
        {
            _client = client;
            _logger = logger;

            _eventHandlers.Add("CallerAddedEvent", CallerAdded);
            _eventHandlers.Add("DialogInfoReportedEvent", BotTranscriptFinished);
            _eventHandlers.Add("InteractionFinishedEvent", VoiceBotCallFinished);
        }

        public bool IsConferenceCall
        {
            get
            {
                return _currentBotCallInfo != null;
            }
        }

        public void HandleEventMessage(VoiceBotStreamEvent streamEvent)
        {
            _eventHandlers.TryGetValue(streamEvent.EventType, out var handler);
            if (handler == null)
            {
                _logger.LogWarning(
                    "Unknown voice bot event type: {EventType}. ConferenceId: {ConferenceId}",
                    streamEvent.EventType,
                    streamEvent.ConferenceId);
                return;
            }

            handler(streamEvent);
        }

        public async Task<VoiceBotCallInfo?> GetVoiceBotCallInfo(string callerUri)
        {
            // find the latest event with the matching callerId
            var latestEvent = _callEvents
                .Where(kv => kv.Value.CallerId == callerUri)
                .OrderByDescending(kv => kv.Value.Started)
                .FirstOrDefault();

            // With no matching entry, FirstOrDefault returns a default KeyValuePair whose Value is
            // null.
            if (latestEvent.Value == null)
            {
                return null;
            }

            // The conference id is passed with hyphens removed, the same form SendDtmfAsync uses;
            // a conference that no longer exists yields null and leaves the current call
            // unchanged.
            if (await _client.IsConferenceExistsAsync(latestEvent.Value.AccountId, latestEvent.Value.ConferenceId.Replace("-", string.Empty)) == false)
            {
                return null;
            }

            _currentBotCallInfo = latestEvent.Value;
            _logger.LogInformation("Found voice bot call info for conferenceId: {ConferenceId}, CallerUri: {CallerUri}",
                _currentBotCallInfo.ConferenceId,
                callerUri);

            return _currentBotCallInfo;
        }

        public void ClearCurrentCallInfo()
        {
            _currentBotCallInfo = null;
        }

        /// <summary>
        /// Besides the given conference, removes every entry whose Started is more than an hour
        /// before now, so entries for calls that were never cleared do not pile up.
        /// </summary>
        public void ClearCallInfo(string conferenceId)
        {
            ClearCurrentCallInfo();
            _callEvents.TryRemove(conferenceId, out _);

            _logger.LogInformation("Cleared voice bot call info for conferenceId: {ConferenceId}", conferenceId);

            // clear all the old events (usually they are not needed)
            var oldConferenceIds = _callEvents.Values
                .Where(v => v.Started < DateTimeOffset.UtcNow.AddHours(-1))
                .Select(v => v.ConferenceId)
                .ToList();
            foreach (var oldConferenceId in oldConferenceIds)
            {
                _callEvents.TryRemove(oldConferenceId, out _);
            }
        }

        public async Task<bool> SendDtmfAsync(string dtmfTone)
        {
            // All four checks must pass, including a nonzero caller participant id; otherwise no
            // request is made and false is returned.
            if (_currentBotCallInfo == null ||
                _currentBotCallInfo.CallerParticipantId == 0 ||
                string.IsNullOrWhiteSpace(_currentBotCallInfo.AccountId) ||
                string.IsNullOrWhiteSpace(_currentBotCallInfo.ConferenceId))
            {
                return false;
            }

            try
            {
                await _client.SendDtmfToParkerAsync(
                    _currentBotCallInfo.ConferenceId.Replace("-", string.Empty),
                    _currentBotCallInfo.CallerId,
                    _currentBotCallInfo.AccountId,
                    _currentBotCallInfo.CallerParticipantId.ToString(),
                    dtmfTone);

                return true;
            }
            catch
            {
                // Any exception from the client is caught and logged without the exception object,
                // and failure is reported by returning false.
                _logger.LogError(
                    "Failed to send DTMF tone: {DtmfTone} to conferenceId: {ConferenceId}, CallerId: {CallerId}",
                    dtmfTone,
                    _currentBotCallInfo.ConferenceId,
                    _currentBotCallInfo.CallerId);
            }

            return false;
        }

        /// <summary>
        /// Creates a fresh entry with Started set to now. If the conference already has an entry,
        /// Duration, CallSegments and IsFinished are copied from it into the new object, which then
        /// replaces it, so caller details always come from the latest CallerAdded event.
        /// </summary>
        private void CallerAdded(VoiceBotStreamEvent streamEvent)
        {
            try
            {
                var callerAddedEvent = JsonSerializer.Deserialize<VoiceBotCallerAddedEvent>(streamEvent.EventJson);
                if (callerAddedEvent == null)
                {
                    return;
                }

                var voiceBotCallInfo = new VoiceBotCallInfo()
                {
                    Started = DateTimeOffset.UtcNow,
                    ConferenceId = streamEvent.ConferenceId,
                    CallerId = callerAddedEvent.CallerId,
                    CallerParticipantId = callerAddedEvent.CallerParticipantId,
                    BotType = callerAddedEvent.BotType,
                    AccountId = callerAddedEvent.AccountId
                };

                _callEvents.AddOrUpdate(
                    voiceBotCallInfo.ConferenceId,
                    voiceBotCallInfo,
                    (_, info) =>
                    {
                        voiceBotCallInfo.Duration = info.Duration;
                        voiceBotCallInfo.CallSegments = info.CallSegments;
                        voiceBotCallInfo.IsFinished = info.IsFinished;
                        return voiceBotCallInfo;
                    });
            }
            catch (JsonException ex)
            {
                _logger.LogError(
                    ex,
                    "Failed to deserialize CallerAdded event. ConferenceId: {ConferenceId}, EventJson: {EventJson}",
                    streamEvent.ConferenceId,
                    streamEvent.EventJson);
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed here, not only JsonException. An entry created
        /// here has no CallerId until a CallerAdded event arrives, so GetVoiceBotCallInfo cannot
        /// find it by caller before then.
        /// </summary>
        private void BotTranscriptFinished(VoiceBotStreamEvent streamEvent)
        {
            try
            {
                var dialogInfo = JsonSerializer.Deserialize<VoiceBotDialogInfoReportedEvent>(streamEvent.EventJson);
                if (dialogInfo == null)
                {
                    return;
                }

                var voiceBotCallInfo = new VoiceBotCallInfo()
                {
                    Started = DateTimeOffset.UtcNow,
                    ConferenceId = streamEvent.ConferenceId,
                    Duration = dialogInfo.Duration,
                    CallSegments = dialogInfo.Segments.ToArray()
                };

                _callEvents.AddOrUpdate(
                    streamEvent.ConferenceId,
                    voiceBotCallInfo,
                    (_, info) =>
                    {
                        // An existing entry keeps its Started time and caller details; only
                        // Duration and CallSegments are overwritten.
                        info.Duration = dialogInfo.Duration;
                        info.CallSegments = dialogInfo.Segments.ToArray();
                        return info;
                    });
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Failed to deserialize DialogInfoReported event. ConferenceId: {ConferenceId}, EventJson: {EventJson}",
                    streamEvent.ConferenceId,
                    streamEvent.EventJson);
            }
        }

        /// <summary>
        /// Marks the conference finished, creating a bare entry with no caller data if CallerAdded
        /// has not arrived yet; GetVoiceBotCallInfo does not consult IsFinished when it picks a
        /// call.
        /// </summary>
        private void VoiceBotCallFinished(VoiceBotStreamEvent streamEvent)
        {
            var voiceBotCallInfo = new VoiceBotCallInfo()
            {
                Started = DateTimeOffset.UtcNow,
                ConferenceId = streamEvent.ConferenceId,
                IsFinished = true
            };

            _callEvents.AddOrUpdate(
                    streamEvent.ConferenceId,
                    voiceBotCallInfo,
                    (_, info) =>
                    {
                        info.IsFinished = true;
                        return info;
                    });
        }
    }
}
