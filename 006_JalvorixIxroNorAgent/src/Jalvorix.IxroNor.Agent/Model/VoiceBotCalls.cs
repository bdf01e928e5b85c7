/*
 * One voice bot call that extends the caller-added event with an init-only start time and
 * conference id. The call also has a duration, a segment array and a finished flag, all of which
 * stay settable after construction. CallSegment describes one stretch of dialog text with its
 * offset and length, and whether the bot spoke it.
 */
#nullable enable
using System;

namespace Jalvorix.IxroNor.Agent.Model;

public class VoiceBotCallInfo : VoiceBotCallerAddedEvent
{
    public DateTimeOffset Started { get; init; }
    public string? ConferenceId { get; init; }
    public float Duration { get; set; }
    /// <summary>
    /// This is an array, while VoiceBotDialogInfoReportedEvent.Segments is a List, so copying
    /// between them needs a conversion such as ToArray.
    /// </summary>
    public CallSegment[]? CallSegments { get; set; }
    public bool IsFinished { get; set; }
}

public class CallSegment
{
    /// <summary>
    /// Defaults to empty text rather than null.
    /// </summary>
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// The units of Offset and Duration are not defined here.
    /// </summary>
    public float Offset { get; set; }
    public float Duration { get; set; }
    public bool IsBot { get; set; }
}
