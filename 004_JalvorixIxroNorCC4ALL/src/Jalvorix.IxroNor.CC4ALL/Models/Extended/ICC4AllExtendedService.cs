using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended.V2;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;

/// <summary>
/// Service contract for CC4All agent operations. Most commands return bool, but hang-up returns a
/// HangUpResult and DTMF returns nothing.
/// </summary>
public interface ICc4AllExtendedService
{
    Task<bool> StartAsync(string deploymentKey);
    Task InitializeAsync(string jwtKey, string userId, string sip);
    Task StopAsync();
    Task<ILoginData> AuthenticateAsync(string token);
    Task<bool> ChangePresenceAsync(Presence presence, string notes);
    Task<ExtendedPresenceData> GetCurrentPresenceAsync();
    Task<HangUpResult> HangupAsync(string queueId, string sessionId, string scenarioId);
    Task SendDtmfAsync(string scenarioId, string dtmf);
    Task<bool> OutboundCallAsync(string endpointId, string queueId, string phoneNumber);
    Task<bool> WarmTransferStartAsync(string scenarioId, string sessionId, string queueId, string phoneNumber);
    Task<bool> WarmTransferCancelAsync(string scenarioId, string sessionId, string queueId, string phoneNumber);
    Task<bool> SwitchToCallerDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string phoneNumber);
    Task<bool> SwitchToAgentDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string phoneNumber);
    Task<bool> HoldCallAsync(string scenarioId, string queueId);
    Task<bool> ResumeCallAsync(string scenarioId, string queueId);
    Task<bool> ColdTransferAsync(string scenarioId, string sessionId, string queueId, string phoneNumber);
    Task<bool> EjectFromMeetingAsync(string scenarioId, string participantId);
    /// <summary>
    /// Paged contact lookup. The keyword defaults to an empty string, so callers can omit it.
    /// </summary>
    Task<ContactsPageResponse> GetContactsAsync(string queueId, int start, int size, string keyword = "");
    /// <summary>
    /// Unlike GetContactsAsync, this has no keyword default and no paging arguments, so every
    /// caller must pass a keyword.
    /// </summary>
    Task<List<ICC4AllExtendedContact>> GetAllContactsAsync(string queueId, string keyword);
    Task<IExtendedEndpointData[]> GetEndpointsAsync();
    Task<CallVariablesResponse> GetCallVariablesAsync(string sessionId);

    /// <summary>
    /// Takes the same four arguments as the other warm-transfer calls.
    /// </summary>
    Task<bool> WarmTransferFinalizeAsync(string scenarioId, string sessionId, string queueId, string phoneNumber);
    Task<CallHistoryResponse> GetCallHistoryAsync(int pageNumber, int pageSize);
    Task<List<IWaitingCallItem>> GetWaitingMediaByAgentAsync(string agentId);
}

/// <summary>
/// Endpoint data is getter-only, while IQueueExtended below exposes setters.
/// </summary>
public interface IExtendedEndpointData
{
    string EndpointPhoneNumber { get; }
    string ObjectId { get; }
    string QueueRef { get; }
    string DisplayValue { get; }
    string EndpointSipUri { get; }
    string EndpointId { get; }
}

/// <summary>
/// Every queue property has a setter, so implementations can be updated in place after they are
/// created.
/// </summary>
public interface IQueueExtended
{
    //
    // Summary:
    //     Gets or sets the reference of this Queue.
    string QueueRef { get; set; }

    //
    // Summary:
    //     Gets or sets the Name of this Queue.
    string QueueName { get; set; }

    //
    // Summary:
    //     Gets or sets a value indicating whether Gets or sets if this Queue is Attached
    //     for this User.
    bool IsAttached { get; set; }

    //
    // Summary:
    //     Gets or sets a value indicating whether Gets or sets if this User can Join this
    //     Queue or not.
    bool CanJoin { get; set; }

    //
    // Summary:
    //     Gets or sets a value indicating whether Gets or sets if this User is Supervisor
    //     for this Queue.
    bool IsSupervisor { get; set; }

    //
    // Summary:
    //     Gets or sets a value indicating whether Gets or sets if this User is Operator
    //     for this Queue.
    bool IsOperator { get; set; }
}
