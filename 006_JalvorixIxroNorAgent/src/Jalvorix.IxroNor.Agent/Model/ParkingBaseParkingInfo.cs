using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseParkingInfo
    {
        [JsonPropertyName("accountId")] public string? AccountId { get; set; }

        [JsonPropertyName("accountNumber")] public string? AccountNumber { get; set; }

        [JsonPropertyName("name")] public string? Name { get; set; }

        [JsonPropertyName("email")] public string? Email { get; set; }

        [JsonPropertyName("phone")] public string? Phone { get; set; }

        [JsonPropertyName("permitId")] public string? PermitId { get; set; }

        [JsonPropertyName("permitNumber")] public string? PermitNumber { get; set; }

        [JsonPropertyName("plate")] public string? Plate { get; set; }

        [JsonPropertyName("make")] public string? Make { get; set; }

        [JsonPropertyName("color")] public string? Color { get; set; }

        [JsonPropertyName("enter")] public DateTimeOffset Enter { get; set; }

        [JsonPropertyName("exit")] public DateTimeOffset? Exit { get; set; }

        [JsonPropertyName("monthly")] public bool Monthly { get; set; }

        [JsonPropertyName("rateId")] public string? RateId { get; set; }

        [JsonPropertyName("value")] public decimal Value { get; set; }
    }
}
