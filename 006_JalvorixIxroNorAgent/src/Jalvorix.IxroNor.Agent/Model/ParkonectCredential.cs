/*
 * Stores a login pair tied to a call center, and only the id uses a custom JSON name,
 * fkCallCenter.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public class ParkonectCredential : EntityBase
{
	public string Username { get; set; }
	public string Password { get; set; }

	[JsonPropertyName("fkCallCenter")]
	public long CallCenterId { get; set; }
}
