/*
 * Response holding a conference id that a custom converter turns from JSON text into a Guid.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Infrastructure.Converters;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class FindVoiceBotConferenceIdResponse
{
    /// <summary>
    /// The rules for the text form live in StringToGuidConverter, not in this type.
    /// </summary>
    [JsonConverter(typeof(StringToGuidConverter))]
    public Guid ConferenceId { get; set; }
}
