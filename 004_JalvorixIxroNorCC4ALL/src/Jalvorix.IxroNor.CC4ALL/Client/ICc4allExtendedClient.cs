using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;

namespace Jalvorix.IxroNor.CC4All.Client;

/// <summary>
/// Agent-side call center operations. Contacts are paged by start offset and size (defaults 0 and
/// 100, with an empty keyword), while call history is paged by page number. Every warm transfer
/// call takes the same four ids, cancel and finalize included. Nullable results mean no data came
/// back. CloseCallAsync returns a HangUpResult, where several names share one value.
/// </summary>
public interface ICc4AllExtendedClient
{
    /// <summary>
    /// These identity values are settable on the instance. ISignalRClient.StartAsync takes user,
    /// SIP and tenant as its own arguments.
    /// </summary>
    string SipAddress { get; set; }
    string UserId { get; set; }
    /// <summary>
    /// Two tenant ids are kept. ISignalRClient.StartAsync documents its tenantId parameter as the
    /// Azure tenant.
    /// </summary>
    string AzureTenantId { get; set; }
    string TenantId { get; set; }

    /// <summary>
    ///     Change the agent presence.
    /// </summary>
    /// <param name="presence">Presence state</param>
    /// <param name="note">Description</param>
    /// <returns>True if succeed</returns>
    Task<bool> ChangePresenceAsync(Agent.Utils.Enums.Presence presence, string note);

    /// <summary>
    ///     Get current agent presence data.
    /// </summary>
    /// <returns>Presence data</returns>
    Task<ExtendedPresenceData?> GetCurrentPresenceAsync();

    /// <summary>
    ///     Get queues that the agent can
    ///     transfer call to.
    /// </summary>
    /// <returns>List of Queues</returns>
    Task<List<QueueExtended>?> GetQueuesAsync();

    /// <summary>
    ///     Get outbound numbers that the agent can
    ///     make calls to.
    /// </summary>
    /// <returns>List of endpoints</returns>
    Task<IExtendedEndpointData[]?> GetEndpointsAsync();

    /// <summary>
    ///     Gets company contacts
    /// </summary>
    /// <param name="queueId">Queue filter by</param>
    Task<ContactsPageResponse?> GetContactsAsync(string queueId, int start = 0, int size = 100, string keyword = "");

    /// <summary>
    ///     Do an outbound call.
    /// </summary>
    /// <param name="endpointId">Id of the outbound caller</param>
    /// <param name="queueId">Id of the queue that will be used to route the call</param>
    /// <param name="toUri">Uri to call</param>
    /// <returns>True if call is initiated</returns>
    Task<bool> OutboundCallAsync(string endpointId, string queueId, string toUri);

    /// <summary>
    ///     Do a cold transfer by scenario
    /// </summary>
    /// <param name="scenarioId">Call scenario id</param>
    /// <param name="sessionId">CallSessionId</param>
    /// <param name="targetUri">Cold transfer target sip</param>
    /// <returns>True if the command is received on the server side</returns>
    Task<bool> ColdTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri);
    /// <summary>
    ///     Makes a warm transfer start by scenario.
    /// </summary>
    /// <param name="scenarioId">Call scenario id</param>
    /// <param name="sessionId">CallSessionId</param>
    /// <param name="targetUri">Target Sip address to connect with</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<bool> WarmTransferStartAsync(string scenarioId, string sessionId, string queueId, string targetUri);
    /// <summary>
    ///     Cancels a warm transfer.
    /// </summary>
    /// <param name="scenarioId">Call scenario id</param>
    /// <param name="sessionId">CallSessionId</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<bool> WarmTransferCancelAsync(string scenarioId, string sessionId, string queueId, string targetUri);
    /// <summary>
    ///     Finalize a warm transfer.
    /// </summary>
    /// <param name="scenarioId">Call scenario id</param>
    /// <param name="sessionId">CallSessionId</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<bool> WarmTransferFinalizeAsync(string scenarioId, string sessionId, string queueId, string targetUri);
    /// <summary>
    ///     Makes a warm transfer switch to talk to the queue caller.
    /// </summary>
    /// <param name="scenarioId">Call scenario id</param>
    /// <param name="sessionId">CallSessionId</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<bool> SwitchToCallerDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri);
    /// <summary>
    ///     Makes a warm transfer switch to talk to the transfer target person.
    /// </summary>
    /// <param name="scenarioId">Call scenario id</param>
    /// <param name="sessionId">CallSessionId</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<bool> SwitchToAgentDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri);

    /// <summary>
    ///     Makes a hold of the call.
    /// </summary>
    /// <param name="scenarioId">Call scenario</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<bool> HoldCallAsync(string scenarioId, string queueId);

    /// <summary>
    ///     Resumes the call after hold.
    /// </summary>
    /// <param name="scenarioId">Call scenario</param>
    /// <returns>True</returns>
    Task<bool> ResumeCallAsync(string scenarioId, string queueId);

    /// <summary>
    ///     Closes the call.
    /// </summary>
    /// <param name="scenarioId">Call scenario</param>
    /// <returns>True if the there was no error on the server side</returns>
    Task<HangUpResult> CloseCallAsync(string scenarioId);

    /// <summary>
    ///     Removes a participant from conference call.
    /// </summary>
    /// <param name="scenarioId">Call scenario</param>
    /// <param name="participantId">ParticipantId</param>
    Task<bool> EjectFromMeetingAsync(string scenarioId, string participantId);

    /// <summary>
    ///     Sends DTMF signal to the conferenece.
    /// </summary>
    Task<bool> SendDtmfAsync(string scenarioId, string tone);


    /// <summary>
    ///     Gets the current call informations.
    /// </summary>
    /// <returns>Call informations</returns>
    Task<CallVariablesResponse?> GetCallVariablesAsync(string sessionId);

    /// <summary>
    ///     Get Call History for the current agent.
    /// </summary>
    /// <returns>Call information</returns>
    Task<CallHistoryResponse?> GetCallHistoryAsync(int pageNumber, int pageSize);

    /// <summary>
    /// Get the waiting media for a specific agent from the call center.
    /// </summary>
    Task<List<IWaitingCallItem>?> GetWaitingMediaByAgentAsync(string agentId);
}
