/*
 * Voice bot call state: handles stream events, looks up call info by caller URI, clears info for a
 * conference or the current call, and sends DTMF tones.
 */
using Jalvorix.IxroNor.Agent.Model.SignalR;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IVoiceBotService
{
    bool IsConferenceCall { get; }
    
    void HandleEventMessage(VoiceBotStreamEvent streamEvent);

    Task<VoiceBotCallInfo> GetVoiceBotCallInfo(string callerUri);

    void ClearCallInfo(string conferenceId);

    Task<bool> SendDtmfAsync(string dtmfTone);

    void ClearCurrentCallInfo();
}
