/*
 * Models the interactions reply as two lists, waiting and active, whose items use the same
 * camelCase keys. Waiting and Active repeat their properties rather than sharing a base type, so a
 * new field has to be added to both. They differ in that Waiting implements IWaitingCallItem and
 * types FirstAgentId and InternalMediaIdentificationName as object, where Active uses string.
 * Properties typed object take whatever JSON value arrives; with System.Text.Json that is a
 * JsonElement rather than a string or number.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class InteractionResponse
{

    /// <summary>
    /// A missing "waiting" key leaves this list null rather than empty; the same holds for the
    /// active list.
    /// </summary>
    [JsonPropertyName("waiting")]
    public List<Waiting> Waiting { get; set; }

    [JsonPropertyName("active")]
    public List<Active> Active { get; set; }
}

public class Active
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    /// <summary>
    /// ScenarioId is typed object, so any JSON value is accepted and callers must inspect its kind
    /// before use.
    /// </summary>
    [JsonPropertyName("scenarioId")]
    public object ScenarioId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("contactInformation")]
    public string ContactInformation { get; set; }

    [JsonPropertyName("description")]
    public object Description { get; set; }

    /// <summary>
    /// StartDate stays as text; no date parsing happens here.
    /// </summary>
    [JsonPropertyName("startDate")]
    public string StartDate { get; set; }

    /// <summary>
    /// Type, Status, Direction and SendType are raw ints with no enum mapping in this class.
    /// </summary>
    [JsonPropertyName("type")]
    public int Type { get; set; }

    [JsonPropertyName("status")]
    public int Status { get; set; }

    [JsonPropertyName("queuePriority")]
    public int QueuePriority { get; set; }

    [JsonPropertyName("queueName")]
    public string QueueName { get; set; }

    [JsonPropertyName("queueId")]
    public string QueueId { get; set; }

    [JsonPropertyName("externalUrl")]
    public object ExternalUrl { get; set; }

    [JsonPropertyName("sessionId")]
    public string SessionId { get; set; }

    /// <summary>
    /// Skills are untyped objects, so this model does not read their fields.
    /// </summary>
    [JsonPropertyName("skills")]
    public List<object> Skills { get; set; }

    [JsonPropertyName("isPickupEnabled")]
    public bool IsPickupEnabled { get; set; }

    /// <summary>
    /// Typed string here but object on Waiting; a JSON number fails to deserialize here, while
    /// Waiting accepts it.
    /// </summary>
    [JsonPropertyName("firstAgentId")]
    public string FirstAgentId { get; set; }

    [JsonPropertyName("internalMediaIdentificationName")]
    public string InternalMediaIdentificationName { get; set; }

    [JsonPropertyName("isLastMessageSeen")]
    public bool IsLastMessageSeen { get; set; }

    [JsonPropertyName("voicemailFilePath")]
    public object VoicemailFilePath { get; set; }

    [JsonPropertyName("voicemailIsTranscriptionProcessed")]
    public bool VoicemailIsTranscriptionProcessed { get; set; }

    [JsonPropertyName("voicemailExpireDate")]
    public object VoicemailExpireDate { get; set; }

    [JsonPropertyName("entryPointEmail")]
    public object EntryPointEmail { get; set; }

    [JsonPropertyName("direction")]
    public int Direction { get; set; }

    [JsonPropertyName("monitoringSupervisorId")]
    public object MonitoringSupervisorId { get; set; }

    [JsonPropertyName("isIVRWarmTransfer")]
    public bool IsIVRWarmTransfer { get; set; }

    /// <summary>
    /// IsOnHold and IsIVRWarmTransfer are false when their keys are missing.
    /// </summary>
    [JsonPropertyName("isOnHold")]
    public bool IsOnHold { get; set; }

    [JsonPropertyName("sendType")]
    public int SendType { get; set; }

    [JsonPropertyName("activeVariableText")]
    public object ActiveVariableText { get; set; }

    [JsonPropertyName("offeringVariableText")]
    public object OfferingVariableText { get; set; }

    /// <summary>
    /// The JSON key wasTransferred maps to WasTransferred, while the call models use the name
    /// WasCallTransferred.
    /// </summary>
    [JsonPropertyName("wasTransferred")]
    public bool WasTransferred { get; set; }
}

/// <summary>
/// Uses the same keys as Active, and implementing IWaitingCallItem lets waiting entries be handled
/// through that interface.
/// </summary>
public class Waiting: IWaitingCallItem
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("scenarioId")]
    public object ScenarioId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("contactInformation")]
    public string ContactInformation { get; set; }

    [JsonPropertyName("description")]
    public object Description { get; set; }

    /// <summary>
    /// The start time is kept exactly as sent.
    /// </summary>
    [JsonPropertyName("startDate")]
    public string StartDate { get; set; }

    [JsonPropertyName("type")]
    public int Type { get; set; }

    [JsonPropertyName("status")]
    public int Status { get; set; }

    [JsonPropertyName("queuePriority")]
    public int QueuePriority { get; set; }

    [JsonPropertyName("queueName")]
    public string QueueName { get; set; }

    [JsonPropertyName("queueId")]
    public string QueueId { get; set; }

    [JsonPropertyName("externalUrl")]
    public object ExternalUrl { get; set; }

    [JsonPropertyName("sessionId")]
    public string SessionId { get; set; }

    [JsonPropertyName("skills")]
    public List<object> Skills { get; set; }

    [JsonPropertyName("isPickupEnabled")]
    public bool IsPickupEnabled { get; set; }

    /// <summary>
    /// Typed object here, unlike the string on Active, so a value of any JSON type is taken.
    /// </summary>
    [JsonPropertyName("firstAgentId")]
    public object FirstAgentId { get; set; }

    [JsonPropertyName("internalMediaIdentificationName")]
    public object InternalMediaIdentificationName { get; set; }

    [JsonPropertyName("isLastMessageSeen")]
    public bool IsLastMessageSeen { get; set; }

    [JsonPropertyName("voicemailFilePath")]
    public object VoicemailFilePath { get; set; }

    [JsonPropertyName("voicemailIsTranscriptionProcessed")]
    public bool VoicemailIsTranscriptionProcessed { get; set; }

    [JsonPropertyName("voicemailExpireDate")]
    public object VoicemailExpireDate { get; set; }

    [JsonPropertyName("entryPointEmail")]
    public object EntryPointEmail { get; set; }

    [JsonPropertyName("direction")]
    public int Direction { get; set; }

    [JsonPropertyName("monitoringSupervisorId")]
    public object MonitoringSupervisorId { get; set; }

    [JsonPropertyName("isIVRWarmTransfer")]
    public bool IsIVRWarmTransfer { get; set; }

    [JsonPropertyName("isOnHold")]
    public bool IsOnHold { get; set; }

    [JsonPropertyName("sendType")]
    public int SendType { get; set; }

    [JsonPropertyName("activeVariableText")]
    public object ActiveVariableText { get; set; }

    [JsonPropertyName("offeringVariableText")]
    public object OfferingVariableText { get; set; }

    [JsonPropertyName("wasTransferred")]
    public bool WasTransferred { get; set; }
}
