/*
 * Voice bot event payloads and their type names. The caller-added event carries a bot type,
 * account, caller id and participant number. The dialog-info event carries a duration and a list
 * of CallSegment entries. VoiceBotEventType holds the event type strings as constants. The payload
 * properties are init-only, so their values are fixed once an object is built.
 */
#nullable enable

namespace Jalvorix.IxroNor.Agent.Model;

public class VoiceBotCallerAddedEvent
{
    public string? BotType { get; init; }
    public string? AccountId { get; init; }
    public string? CallerId { get; init; }
    /// <summary>
    /// A plain long, so it is 0 when the field is absent.
    /// </summary>
    public long CallerParticipantId { get; init; }
}

public class VoiceBotDialogInfoReportedEvent
{
    public float Duration { get; init; }
    public System.Collections.Generic.List<CallSegment>? Segments { get; init; }
}

public class VoiceBotEventType
{
    /// <summary>
    /// Matching depends on these values, not on the constant names, so a constant can be renamed
    /// but its value must stay exactly as written.
    /// </summary>
    public const string CallerAdded = "CallerAddedEvent";
    public const string VoiceBotReady = "VoiceBotReadyEvent";
    public const string InitialIntentAnalyzed = "InitialIntentAnalyzedEvent";
    public const string DialogInfoReported = "DialogInfoReportedEvent";
    public const string CallTransferred = "CallTranferredEvent";
    public const string CallerLeft = "CallerLeftEvent";
    public const string AgentLeft = "AgentLeftEvent";
    public const string BotLeft = "BotLeftEvent";
    public const string AudioUploaded = "AudioUploadedEvent";
    public const string InteractionFinished = "InteractionFinishedEvent";
}
