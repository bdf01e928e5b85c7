/*
 * Describes one access credential as exchanged in JSON. Each property has a camelCase name fixed
 * by JsonPropertyName, so renaming a C# property does not change the wire format. Start and end
 * dates are nullable, so a credential can arrive without a validity window, and the nested
 * configuration object holds one external access-control identifier.
 */
using System;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
	public class ParkingBaseCredential
	{
		[JsonPropertyName("cardNumber")]
		public string CardNumber { get; set; }
		[JsonPropertyName("siteCode")]
		public string SiteCode { get; set; }
		[JsonPropertyName("serialNumber")]
		public string SerialNumber { get; set; }
		[JsonPropertyName("credentialType")]
		public string CredentialType { get; set; }
		[JsonPropertyName("startDate")]
		public DateTimeOffset? StartDate { get; set; }
		[JsonPropertyName("endDate")]
		public DateTimeOffset? EndDate { get; set; }
		[JsonPropertyName("documentId")]
		public string DocumentId { get; set; }
		[JsonPropertyName("description")]
		public string Description { get; set; }
		[JsonPropertyName("rfidEncodingFormat")]
		public string RfidEncodingFormat { get; set; }
		[JsonPropertyName("rfidEncodingType")]
		public string RfidEncodingType { get; set; }
		[JsonPropertyName("externalAccessCredentialConfiguration")]
		public ParkingBaseExternalAccessCredentialConfiguration ExternalAccessCredentialConfiguration { get; set; }

	}
	/// <summary>
	/// This type is nested under ExternalAccessCredentialConfiguration, and a missing JSON object
	/// leaves that property null.
	/// </summary>
	public class ParkingBaseExternalAccessCredentialConfiguration
	{
		[JsonPropertyName("unifiAccessControlExternalId")]
		public string UnifiAccessControlExternalId { get; set; }
	}
}
