/*
 * Declares a call-handling service. It tracks the current lot, lane and call, starts and
 * authenticates, manages presence and event-listener readiness, and drives call control: hangup,
 * DTMF, outbound calls, hold and resume, cold and warm transfer, contacts and waiting media.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;

namespace Jalvorix.IxroNor.Agent;

public interface ICallService
{
    Lot CurrentLot { get; }
    Lane CurrentLane { get; }
    Call CurrentCall { get; }

    void SetCurrentLotLane(Lot lot, Lane lane);
    /// <summary>
    /// Returns a bool, so a given session id can fail to select a call.
    /// </summary>
    bool SetCurrentCall(string sessionId);
    string CallServiceType { get; }
    Task<bool> StartAsync(CallCenterSettings? settings = null);
    Task<bool> AuthenticateAsync(string accessToken, string azureUserId);
    Task InitializeAsync();
    Task<bool> ChangePresenceAsync(Presence presence, string notes);
    Task GetCurrentPresenceAsync();
    Task<bool> IsEventsListenerReadyAsync();
    /// <summary>
    /// The default wait is 30000 milliseconds, which is 30 seconds.
    /// </summary>
    Task<bool> IsApiAvailableAsync(int waitTimeoutMsec = 30000);
    Task<HangUpResult> HangupAsync();
    Task SendDtmfAsync(string dtmf);
    Task DestroyAsync();
    Task<bool> MakeOutboundCallAsync(string phoneNumber);
    Task<bool> WarmTransferStartAsync(string phoneNumber);
    Task<bool> WarmTransferCancelAsync(string phoneNumber);
    Task<bool> SwitchToCallerDuringWarmTransferAsync();
    Task<bool> SwitchToAgentDuringWarmTransferAsync();
    Task<bool> HoldCallAsync();
    Task<bool> ResumeCallAsync();
    Task<string> ColdTransferAsync(string phoneNumber);
    Task<bool> EjectFromMeetingAsync(string ejectSourceUri);
    /// <summary>
    /// Contacts are paged with start and size; by default this fetches the first 100, sorted by the
    /// Agent column, with an empty keyword.
    /// </summary>
    Task<bool> GetContactsAsync(int start = 0, int size = 100, string keyword = "", string sortColumn = "Agent");
    Task<bool> GetAllContactsAsync(string keyword = "", string sortColumn = "Agent");
    Task<bool> WarmTransferFinalizeAsync();
    Task<List<IWaitingCallItem>?> GetWaitingMediaByAgentAsync();
}
