/*
 * Links one record to identifiers in three outside systems, each read and written under a fixed
 * camelCase JSON name.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
	public class ParkingBaseExternalConfig
	{
		[JsonPropertyName("skidataId")]
		public string SkidataId { get; set; }
		[JsonPropertyName("tagMasterCredentialId")]
		public string TagMasterCredentialId { get; set; }
		[JsonPropertyName("unifiAccessControlUserId")]
		public string UnifiAccessControlUserId { get; set; }
	}
}
