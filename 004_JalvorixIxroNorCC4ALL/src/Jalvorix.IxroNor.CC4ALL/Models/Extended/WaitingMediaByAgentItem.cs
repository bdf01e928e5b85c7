/*
 * Binds one waiting-media entry from JSON whose keys are PascalCase, and exposes it as an
 * IWaitingCallItem. Every property is nullable, so a missing key leaves null rather than a default
 * such as zero or false. The numeric codes MediaType and Status are kept as ints next to their
 * string forms. StartDate and Skills stay as raw strings that nothing in this class parses.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    public class WaitingMediaByAgentItem : IWaitingCallItem
    {
        [JsonPropertyName("SessionId")]
        public string? SessionId { get; set; }

        /// <summary>
        /// A plain int rather than an enum, so unknown codes still deserialize; MediaTypeAsString
        /// carries the text form.
        /// </summary>
        [JsonPropertyName("MediaType")]
        public int? MediaType { get; set; }

        [JsonPropertyName("MediaTypeAsString")]
        public string? MediaTypeAsString { get; set; }

        [JsonPropertyName("CallerName")]
        public string? CallerName { get; set; }

        [JsonPropertyName("CallerPhone")]
        public string? CallerPhone { get; set; }

        [JsonPropertyName("SourceDisplayName")]
        public string? SourceDisplayName { get; set; }

        /// <summary>
        /// Kept as text with no format enforced here.
        /// </summary>
        [JsonPropertyName("StartDate")]
        public string? StartDate { get; set; }

        [JsonPropertyName("QueueRef")]
        public string? QueueRef { get; set; }

        [JsonPropertyName("QueueName")]
        public string? QueueName { get; set; }

        [JsonPropertyName("QueuePriority")]
        public int? QueuePriority { get; set; }

        [JsonPropertyName("IsAssigned")]
        public bool? IsAssigned { get; set; }

        [JsonPropertyName("IsCallPickupEnabled")]
        public bool? IsCallPickupEnabled { get; set; }

        /// <summary>
        /// A raw int code; StatusAsString holds its text form.
        /// </summary>
        [JsonPropertyName("Status")]
        public int? Status { get; set; }

        [JsonPropertyName("StatusAsString")]
        public string? StatusAsString { get; set; }

        [JsonPropertyName("Agent")]
        public string? Agent { get; set; }

        [JsonPropertyName("ScenarioId")]
        public string? ScenarioId { get; set; }

        [JsonPropertyName("CallerIsPstn")]
        public bool? CallerIsPstn { get; set; }

        [JsonPropertyName("CallerIsAdOrManual")]
        public bool? CallerIsAdOrManual { get; set; }

        /// <summary>
        /// A single string, unlike the list-typed skills in the V2 models.
        /// </summary>
        [JsonPropertyName("Skills")]
        public string? Skills { get; set; }

        [JsonPropertyName("IsIVRWarmTransfer")]
        public bool? IsIVRWarmTransfer { get; set; }
    }
}
