using System;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

/// <summary>
/// Representa o chamador na Extended API V2.
/// </summary>
/// <remarks>
/// V2 caller properties:
/// - "id": Unique identifier for the caller
/// - "name": Name of the caller
/// - "contactInformation": Contact number
/// </remarks>
public class CallerV2
{
    /// <summary>
    /// Gets or sets the unique identifier for the caller.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the caller.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the contact information (typically a phone number).
    /// </summary>
    [JsonPropertyName("contactInformation")]
    public string? ContactInformation { get; set; }
}

/// <summary>
/// Represents the current agent in a call session.
/// </summary>
/// <remarks>
/// V2 current agent properties:
/// - "displayName": Display name of the agent
/// - "id": Unique identifier for the agent
/// - "sip": SIP address of the agent
/// - "type": Agent type
/// </remarks>
public class CurrentAgentV2
{
    /// <summary>
    /// Gets or sets the display name of the agent.
    /// </summary>
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier for the agent.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the SIP address of the agent.
    /// </summary>
    [JsonPropertyName("sip")]
    public string? Sip { get; set; }

    /// <summary>
    /// Gets or sets the agent type.
    /// </summary>
    [JsonPropertyName("type")]
    public int Type { get; set; }
}
