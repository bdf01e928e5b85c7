using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

/// <summary>
/// Representa um item do histórico de chamadas na Extended API V2.
/// </summary>
public class CallHistoryItemV2 : ICallHistoryItem
{
    /// <summary>
    /// Each property here binds to the camelCase JSON key named in its attribute. The members
    /// further down re-expose some of these fields under the ICallHistoryItem names.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("queueId")]
    public string? QueueId { get; set; }

    [JsonPropertyName("queueName")]
    public string? QueueName { get; set; }

    /// <summary>
    /// Through ICallHistoryItem this duration becomes DateTimeOffset.MinValue plus the duration, so
    /// 90 s reads as MinValue + 00:01:30. Zero, negative or null durations give null.
    /// </summary>
    [JsonPropertyName("handlingTime")]
    public TimeSpan? HandlingTime { get; set; }

    /// <summary>
    /// This field is kept separate from HandlingTime and is not used to build the interface value.
    /// </summary>
    [JsonPropertyName("handlingSeconds")]
    public int? HandlingSeconds { get; set; }

    [JsonPropertyName("handlingTimeFormatted")]
    public string? HandlingTimeFormatted { get; set; }

    [JsonPropertyName("agentName")]
    public string? AgentName { get; set; }

    /// <summary>
    /// The field is non-nullable, so a missing JSON field reads as false. Handled exposes it as
    /// bool? but is never null.
    /// </summary>
    [JsonPropertyName("isHandled")]
    public bool IsHandled { get; set; }

    [JsonPropertyName("debuggingId")]
    public string? DebuggingId { get; set; }

    [JsonPropertyName("isInboundInteraction")]
    public bool IsInboundInteraction { get; set; }

    [JsonPropertyName("isMissed")]
    public bool IsMissed { get; set; }

    [JsonPropertyName("isCallback")]
    public bool? IsCallback { get; set; }

    /// <summary>
    /// CallTime wraps this value with new DateTimeOffset(DateTime), which takes the offset from
    /// Kind: zero for Utc, the local offset otherwise. EndTime is treated the same way.
    /// </summary>
    [JsonPropertyName("arrivalTime")]
    public DateTime? ArrivalTime { get; set; }

    [JsonPropertyName("endTime")]
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// ContactName returns this value.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("type")]
    public int Type { get; set; }

    /// <summary>
    /// ContactNumber returns this value.
    /// </summary>
    [JsonPropertyName("contactInfo")]
    public string? ContactInfo { get; set; }

    [JsonPropertyName("isColdTransferred")]
    public bool IsColdTransferred { get; set; }

    [JsonPropertyName("isWarmTransferred")]
    public bool IsWarmTransferred { get; set; }

    /// <summary>
    /// SessionId returns this value.
    /// </summary>
    [JsonPropertyName("interactionId")]
    public string? InteractionId { get; set; }

    [JsonPropertyName("isUnify")]
    public bool? IsUnify { get; set; }

    [JsonPropertyName("hasRecording")]
    public bool? HasRecording { get; set; }

    /// <summary>
    /// The nested object reads its list from the key "Skills". That list is separate from the
    /// top-level "skills" list.
    /// </summary>
    [JsonPropertyName("extraProperties")]
    public ExtraProperties? ExtraProperties { get; set; }

    [JsonPropertyName("skills")]
    public List<string>? Skills { get; set; }

    // ==================================================================
    // V2 - Propriedades mapeadas para a interface
    // ==================================================================

    /// <summary>
    /// Na V2, o ID do contato não está disponível no CallHistory.
    /// </summary>
    public new string ContactId => "N/A"; // Não disponível na V2 CallHistory

    /// <summary>
    /// Mapeia para o campo "name".
    /// </summary>
    public new string? ContactName => Name;

    /// <summary>
    /// Mapeia para o campo "contactInfo".
    /// </summary>
    public new string? ContactNumber => ContactInfo;

    /// <summary>
    /// O SessionId na V2 é o InteractionId.
    /// </summary>
    public new string? SessionId => InteractionId;

    /// <summary>
    /// Mapeia para o campo "isHandled".
    /// </summary>
    public new bool? Handled => IsHandled;

    /// <summary>
    /// Mapeia para "arrivalTime".
    /// </summary>
    public new DateTimeOffset? CallTime => ArrivalTime.HasValue ? new DateTimeOffset(ArrivalTime.Value) : null;

    /// <summary>
    /// Mapeia para "endTime".
    /// </summary>
    public new DateTimeOffset? CallTimeEnd => EndTime.HasValue ? new DateTimeOffset(EndTime.Value) : null;

    /// <summary>
    /// Mapeia para "isInboundInteraction".
    /// </summary>
    public new bool? IsIncomingCall => IsInboundInteraction;

    /// <summary>
    /// Mapeia para "isMissed".
    /// </summary>
    public new bool? IsMissing => IsMissed;

    /// <summary>
    /// Na V2 o HandlingTime é TimeSpan, não DateTimeOffset.
    /// Converte para DateTimeOffset quando a duração é positiva.
    /// </summary>
    DateTimeOffset? ICallHistoryItem.HandlingTime => HandlingTime.HasValue && HandlingTime.Value.TotalSeconds > 0
        ? DateTimeOffset.MinValue.Add(HandlingTime.Value)
        : null;
}

/// <summary>
/// Propriedades extras V2
/// </summary>
public class ExtraProperties
{
    /// <summary>
    /// Skills do item de histórico.
    /// </summary>
    [JsonPropertyName("Skills")]
    public List<string>? Skills { get; set; }
}
