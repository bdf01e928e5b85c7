/*
 * Models one call session from the Extended API V2, read with System.Text.Json from camelCase keys
 * into CallSessionExtendedV2 and its small nested models for agent, caller, skill and transfer
 * target. The class keeps those raw fields and also implements ICallSession by deriving values
 * from them, such as caller identity, SIP addresses, a conversation key and a DateTime start date
 * parsed from the string field. Its conference status is not sent directly. It is recomputed on
 * every read from State and the type of CurrentAgent, which pick either the primary-agent or the
 * secondary-agent mapping, and V1ConferenceAction is returned when there is no current agent.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

/// <summary>
/// Sessão de chamada da Extended API V2.
/// </summary>
[LogFilterEnabled]
public sealed class CallSessionExtendedV2 : ICallSession
{
    /// <summary>
    /// Identificador da sessão.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Skill variables as sent by the API; nothing in this class reads them.
    /// </summary>
    [JsonPropertyName("skills")]
    public IEnumerable<SkillVariableModel>? Skills { get; set; }

    [JsonPropertyName("caller")]
    public CallerModel? Caller { get; set; }

    [JsonPropertyName("queueId")]
    public Guid? QueueId { get; set; }

    [JsonPropertyName("queueName")]
    public string? QueueName { get; set; }

    /// <summary>
    /// Input to every conference status mapping; when it is null, ConferenceAction is always
    /// Unavailable.
    /// </summary>
    [JsonPropertyName("state")]
    public AgentInteractionStatus? State { get; set; }

    /// <summary>
    /// Its Type decides which status mapping applies, and its Sip feeds PrimaryAgentSip and, for a
    /// secondary agent, TransferTargetUri.
    /// </summary>
    [JsonPropertyName("currentAgent")]
    public CallSessionAgentModel? CurrentAgent { get; set; }

    [JsonPropertyName("transferTarget")]
    public TransferTarget? TransferTarget { get; set; }

    /// <summary>
    /// Raw text kept as received; the explicit ICallSession.StartDate below parses it.
    /// </summary>
    [JsonPropertyName("startDate")]
    public string? StartDate { get; set; }

    [JsonPropertyName("hasCallerLeft")]
    public bool HasCallerLeft { get; set; }

    [JsonPropertyName("wasCallTransferred")]
    public bool WasCallTransferred { get; set; }

    /// <summary>
    /// Only Outgoing makes IsOutboundCall true.
    /// </summary>
    [JsonPropertyName("callType")]
    public CallType CallType { get; set; }

    [JsonPropertyName("internalMediaIdentificationName")]
    public string? InternalMediaIdentificationName { get; set; }

    [JsonPropertyName("supervisorId")]
    public string? SupervisorId { get; set; }

    [JsonPropertyName("isAcceptedCall")]
    public bool IsAcceptedCall { get; set; }

    [JsonPropertyName("monitorType")]
    public MonitoringTypes MonitorType { get; set; }

    [JsonPropertyName("supervisingStartDate")]
    public string? SupervisingStartDate { get; set; }

    [JsonPropertyName("hasBeenHandled")]
    public bool HasBeenHandled { get; set; }

    [JsonPropertyName("isFallback")]
    public bool IsFallback { get; set; }

    [JsonPropertyName("isColdTransferLeave")]
    public bool IsColdTransferLeave { get; set; }

    [JsonPropertyName("warmInviteRejected")]
    public bool WarmInviteRejected { get; set; }

    [JsonPropertyName("wasWarmTransferConferenceMode")]
    public bool WasWarmTransferConferenceMode { get; set; }

    [JsonPropertyName("isCallParked")]
    public bool IsCallParked { get; set; }

    [JsonPropertyName("isColdTransferRejected")]
    public bool IsColdTransferRejected { get; set; }

    [JsonPropertyName("isCallbackRegistered")]
    public bool IsCallbackRegistered { get; set; }

    [JsonPropertyName("isIVRWarmTransfer")]
    public bool IsIVRWarmTransfer { get; set; }

    [JsonPropertyName("secondaryAgentName")]
    public string? SecondaryAgentName { get; set; }

    [JsonPropertyName("isSimultaneousOffering")]
    public bool IsSimultaneousOffering { get; set; }

    [JsonPropertyName("simultaneousOfferingAgentIds")]
    public List<Guid>? SimultaneousOfferingAgentIds { get; set; }

    [JsonPropertyName("activeVariableText")]
    public string? ActiveVariableText { get; set; }

    [JsonPropertyName("offeringVariableText")]
    public string? OfferingVariableText { get; set; }

    [JsonPropertyName("transferInitiatorName")]
    public string? TransferInitiatorName { get; set; }

    /// <summary>
    /// Non-nullable, so a payload without callId leaves the default Guid; ConversationKey is built
    /// from this value.
    /// </summary>
    [JsonPropertyName("callId")]
    public Guid CallId { get; set; }

    [JsonPropertyName("platformType")]
    public string? PlatformType { get; set; }

    [JsonPropertyName("transcriptionInProgress")]
    public bool TranscriptionInProgress { get; set; }

    [JsonPropertyName("transcriptionStarted")]
    public bool TranscriptionStarted { get; set; }

    [JsonPropertyName("transcriptionLanguage")]
    public string? TranscriptionLanguage { get; set; }

    [JsonPropertyName("recordingInProgress")]
    public bool RecordingInProgress { get; set; }

    [JsonPropertyName("activeWrapUpAgentsId")]
    public List<string>? ActiveWrapUpAgentsId { get; set; }

    [JsonPropertyName("fallbackType")]
    public FallbackType? FallbackType { get; set; }

    [JsonPropertyName("fallbackFrom")]
    public string? FallbackFrom { get; set; }

    [JsonPropertyName("callbackQueueName")]
    public string? CallbackQueueName { get; set; }

    /// <summary>
    /// Status carried over from V1. It is returned when CurrentAgent is null, and its WarmCanceled
    /// value changes the secondary agent's Active mapping.
    /// </summary>
    [JsonPropertyName("v1ConferenceAction")]
    public ConferenceStatusAction V1ConferenceAction { get; set; }

    [JsonPropertyName("v1ActionHistory")]
    public ConferenceStatusAction[]? V1ActionHistory { get; set; }

    // ==================================================================
    // V2 - Propriedades derivadas
    // ==================================================================

    /// <summary>
    /// Na V2 o SessionId é o campo "id".
    /// </summary>
    public string? SessionId => Id?.ToString();

    /// <summary>
    /// V2 não tem ActionHistory nem ConferenceAction direto.
    /// Calcularemos o status com base na state e no currentAgent.
    /// </summary>
    public ConferenceStatusAction ConferenceAction => GetConferenceAction();

    /// <summary>
    /// Order matters: the State null check runs before the V1 fallback, so a null State gives
    /// Unavailable even when V1ConferenceAction holds another value. Example: State Active with no
    /// CurrentAgent and V1ConferenceAction OnHold returns OnHold, while State Active with a
    /// PrimaryAgent returns Accepted.
    /// </summary>
    private ConferenceStatusAction GetConferenceAction()
    {
        // Na V2 não temos ActionHistory. Calculamos o status com base na state + currentAgent.
        if (State is null) return ConferenceStatusAction.Unavailable;

        // Determina se é o PrimaryAgent ou SecondaryAgent
        var isPrimary = CurrentAgent is not null && CurrentAgent.Type == CallSessionParticipantType.PrimaryAgent;
        // Both flags are false when CurrentAgent is null or has any other participant type.
        var isSecondary = CurrentAgent is not null && CurrentAgent.Type == CallSessionParticipantType.SecondaryAgent;

        // Sem CurrentAgent não se pode inferir o status pela state;
        // nesse caso usa-se o V1ConferenceAction.
        if (CurrentAgent == null && V1ConferenceAction != ConferenceStatusAction.Unavailable)
        {
            // Reached only with a null CurrentAgent. If V1ConferenceAction is Unavailable, control
            // falls through to the final Unavailable.
            return V1ConferenceAction;
        }

        if (isPrimary)
        {
            return GetPrimaryAgentConferenceStatus();
        }
        else if (isSecondary)
        {
            return GetSecondaryAgentConferenceStatus();
        }

        // Covers a current agent that is neither primary nor secondary, and a missing agent with
        // no usable V1 status.
        return ConferenceStatusAction.Unavailable;
    }

    /// <summary>
    /// Maps each AgentInteractionStatus one-to-one to a ConferenceStatusAction for the primary
    /// agent. State is checked again so that State.Value below is never read on null.
    /// </summary>
    private ConferenceStatusAction GetPrimaryAgentConferenceStatus()
    {
        if (State is null) return ConferenceStatusAction.Unavailable;

        switch (State.Value)
        {
            case AgentInteractionStatus.Offering:
            // A registered callback is reported with the same status as an offered call.
            case AgentInteractionStatus.CallbackRegistered:
                return ConferenceStatusAction.Offering;

            case AgentInteractionStatus.Paused:
                return ConferenceStatusAction.OnHold;

            case AgentInteractionStatus.Resumed:
                return ConferenceStatusAction.Resumed;

            case AgentInteractionStatus.Parked:
                return ConferenceStatusAction.OperatorPark;

            case AgentInteractionStatus.OutboundAcceptedByAgent:
                return ConferenceStatusAction.OutboundAcceptedByAgent;

            case AgentInteractionStatus.Terminated:
                return ConferenceStatusAction.Terminated;

            // NotApplicable is mapped to WarmAccepted for the primary agent.
            case AgentInteractionStatus.NotApplicable:
                return ConferenceStatusAction.WarmAccepted;

            case AgentInteractionStatus.CalleeUnavailable:
                return ConferenceStatusAction.Unavailable;

            case AgentInteractionStatus.WarmTransferConsultingCaller:
                return ConferenceStatusAction.WarmSwitchToCaller;

            case AgentInteractionStatus.WarmTransferConsultingAgent:
                return ConferenceStatusAction.WarmSwitchToAgent;

            case AgentInteractionStatus.InitiatedWarmTransferConferenceMode:
                return ConferenceStatusAction.WarmSwitchToConferenceMode;

            case AgentInteractionStatus.WarmTransferInviteSent:
                return ConferenceStatusAction.WarmInviteSent;

            case AgentInteractionStatus.WarmTransferInviteAccepted:
                return ConferenceStatusAction.WarmInviteAccepted;

            case AgentInteractionStatus.WarmTransferInviteRejected:
                return ConferenceStatusAction.WarmInviteRejected;

            case AgentInteractionStatus.WarmCanceledBySecondAgent:
                return ConferenceStatusAction.WarmCanceledBySecondAgent;

            case AgentInteractionStatus.WarmCanceled:
                return ConferenceStatusAction.WarmCanceled;

            case AgentInteractionStatus.Active:
                return ConferenceStatusAction.Accepted;

            // Any state not listed, including the secondary-only invitation states, yields
            // Unavailable.
            default:
                return ConferenceStatusAction.Unavailable;
        }
    }

    /// <summary>
    /// Secondary-agent mapping. It covers fewer states than the primary one, and its own invitation
    /// states map to the same warm transfer statuses the primary side uses.
    /// </summary>
    private ConferenceStatusAction GetSecondaryAgentConferenceStatus()
    {
        if (State is null) return ConferenceStatusAction.Unavailable;

        switch (State.Value)
        {
            case AgentInteractionStatus.Offering:
                return ConferenceStatusAction.Offering;

            case AgentInteractionStatus.Terminated:
                return ConferenceStatusAction.Terminated;

            case AgentInteractionStatus.ReceivingWarmTransferInvitation:
                return ConferenceStatusAction.WarmInviteSent;

            case AgentInteractionStatus.AcceptedWarmTransferInvitation:
                return ConferenceStatusAction.WarmAccepted;

            case AgentInteractionStatus.EnteredConferenceModeForAcceptedWarmTransfer:
                return ConferenceStatusAction.WarmSwitchToConferenceMode;

            // Example: Active with V1ConferenceAction WarmCanceled gives WarmCanceled; Active with
            // V1ConferenceAction Accepted gives Accepted.
            case AgentInteractionStatus.Active:
                // Transferência cancelada antes — mantém WarmCanceled
                if (V1ConferenceAction == ConferenceStatusAction.WarmCanceled)
                    return ConferenceStatusAction.WarmCanceled;

                // Status "Active" para SecondaryAgent significa que ele conectou/entrou
                return ConferenceStatusAction.Accepted;

            default:
                return ConferenceStatusAction.Unavailable;
        }
    }

    /// <summary>
    /// Returns the Sip of CurrentAgent whatever its Type, so it also yields the secondary agent's
    /// address when that agent is current.
    /// </summary>
    public string? PrimaryAgentSip => CurrentAgent?.Sip; // In V2, currentAgent is the primary agent.

    /// <summary>
    /// Prefers the transfer target's name. Example: with no TransferTarget and a SecondaryAgent
    /// current agent whose Sip is set, that Sip is returned; with a PrimaryAgent current agent it
    /// is null.
    /// </summary>
    public string? TransferTargetUri => TransferTarget?.Name ?? (CurrentAgent?.Type == CallSessionParticipantType.SecondaryAgent ? CurrentAgent?.Sip : null);

    public string? TransferSourceSip => TransferInitiatorName; // In V2, transferInitiatorName is the name (string) of the agent.

    public bool IsOutboundCall => CallType == CallType.Outgoing;

    /// <summary>
    /// Constant false; no V2 field feeds it.
    /// </summary>
    public bool IsTeamsCampaignOutboundCall => false; // Not available in V2

    /// <summary>
    /// CallerUri and CallerName both return Caller.Name.
    /// </summary>
    public string? CallerUri => Caller?.Name; // In V2, caller.name is the principal identifier.

    public string? CallerName => Caller?.Name;

    public string? CallerSip => Caller?.ContactInformation; // V2 has contactInformation (e.g., phone number).

    /// <summary>
    /// V2 não tem ConnectionKey — ConversationKey mapeia para CallId.
    /// </summary>
    public string? ConversationKey => CallId.ToString();

    /// <summary>
    /// Explicit implementation, so it can coexist with the public string StartDate. A null string
    /// gives DateTime.MinValue. Any other text must match the pattern exactly, including the single
    /// space and the trailing Z, or ParseExact throws FormatException; an empty string throws as
    /// well.
    /// </summary>
    DateTime ICallSession.StartDate
    {
        get
        {
            if (StartDate == null)
                return DateTime.MinValue;

            return DateTime.ParseExact(
                StartDate,
                "yyyy-MM-dd HH:mm:ssZ",
                System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

/// <summary>
/// Agente atual na Extended API V2
/// </summary>
public class CallSessionAgentModel
{
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("sip")]
    public string? Sip { get; set; }

    /// <summary>
    /// PrimaryAgent and SecondaryAgent select the status mappings above; any other value leads to
    /// Unavailable unless CurrentAgent is null.
    /// </summary>
    [JsonPropertyName("type")]
    public CallSessionParticipantType Type { get; set; }
}

/// <summary>
/// Caller na Extended API V2
/// </summary>
public class CallerModel
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Read as both CallerUri and CallerName.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Exposed through CallerSip.
    /// </summary>
    [JsonPropertyName("contactInformation")]
    public string? ContactInformation { get; set; }
}

/// <summary>
/// One skill entry from the session's skills list.
/// </summary>
public class SkillVariableModel
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Held as a 64-bit integer, so whole-number JSON weights of any size up to long range
    /// deserialize.
    /// </summary>
    [JsonPropertyName("weight")]
    public long Weight { get; set; }
}

/// <summary>
/// Only the name is read, and it takes precedence in TransferTargetUri.
/// </summary>
public class TransferTarget
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }
}
