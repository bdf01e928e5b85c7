/*
 * Describes the current call as a snapshot: the caller, the queue and skills that apply, the agent
 * holding the call and the transfer target. It also carries flags for fallback, parking, callback,
 * transcription and recording. State, CallType, MonitorType and CurrentAgent.Type are raw ints and
 * the dates are strings, so callers map and parse them themselves. The small classes below are the
 * nested shapes this model refers to.
 */
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public class CurrrentCallModel
{
    public string Id { get; set; }
    public List<Skill> Skills { get; set; }
    public Caller Caller { get; set; }
    public string QueueId { get; set; }
    public string QueueName { get; set; }
    public int State { get; set; }
    public CurrentAgent CurrentAgent { get; set; }
    public AgentTransferTarget AgentTransferTarget { get; set; }
    public string StartDate { get; set; }
    public bool HasCallerLeft { get; set; }
    public bool WasCallTransferred { get; set; }
    public int CallType { get; set; }
    public string InternalMediaIdentificationName { get; set; }
    public string SupervisorId { get; set; }
    public bool IsAcceptedCall { get; set; }
    public int MonitorType { get; set; }
    public string SupervisingStartDate { get; set; }
    public bool HasBeenHandled { get; set; }
    public bool IsFallback { get; set; }
    public bool IsColdTransferLeave { get; set; }
    public bool WarmInviteRejected { get; set; }
    public bool IsCallParked { get; set; }
    public bool IsColdTransferRejected { get; set; }
    public bool IsCallbackRegistered { get; set; }
    public bool IsIVRWarmTransfer { get; set; }
    public string SecondaryAgentName { get; set; }
    public bool IsSimultaneousOffering { get; set; }
    /// <summary>
    /// These agent ids are Guid values, while the other ids in this model are strings.
    /// </summary>
    public List<Guid> SimultaneousOfferingAgentIds { get; set; }
    public string ActiveVariableText { get; set; }
    public string OfferingVariableText { get; set; }
    public string TransferInitiatorName { get; set; }
    /// <summary>
    /// CallId is a Guid kept separately from the string Id above.
    /// </summary>
    public Guid CallId { get; set; }
    public string PlatformType { get; set; }
    public bool TranscriptionInProgress { get; set; }
    public bool TranscriptionStarted { get; set; }
    public string TranscriptionLanguage { get; set; }
    public bool RecordingInProgress { get; set; }
    public List<string> ActiveWrapUpAgentsId { get; set; }
    /// <summary>
    /// Nullable, so null means no fallback type was given, which is distinct from every enum
    /// member.
    /// </summary>
    public FallbackType? FallbackType { get; set; }
    public string FallbackFrom { get; set; }
    // Callback Queue Name
    public string CallbackQueueName { get; set; }
}

public class AgentTransferTarget
{
    public string Name { get; set; }
}

public class Caller
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Sip { get; set; }
}

public class CurrentAgent
{
    public string DisplayName { get; set; }
    public string Id { get; set; }
    public string Sip { get; set; }
    public int Type { get; set; }
}

public class Skill
{
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Weight is a plain int; no range is enforced here.
    /// </summary>
    public int Weight { get; set; }
}
