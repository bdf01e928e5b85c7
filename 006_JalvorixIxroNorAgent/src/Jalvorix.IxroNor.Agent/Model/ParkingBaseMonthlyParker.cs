using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model.Converters;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseMonthlyParker
    {
        [JsonPropertyName("accountId")] public string? AccountId { get; set; }

        [JsonPropertyName("accountNumber")] public string? AccountNumber { get; set; }

        [JsonPropertyName("name")] public string? Name { get; set; }

        [JsonPropertyName("email")] public string? Email { get; set; }

        [JsonPropertyName("phone")] public string? Phone { get; set; }

        [JsonPropertyName("permitId")] public string? PermitId { get; set; }

        [JsonPropertyName("permitNumber")] public string? PermitNumber { get; set; }

        [JsonPropertyName("status")] public string? Status { get; set; }

        [JsonPropertyName("vehicleId")] public string? VehicleId { get; set; }

        [JsonPropertyName("make")] public string? Make { get; set; }

        [JsonPropertyName("model")] public string? Model { get; set; }

        [JsonPropertyName("plate")] public string? Plate { get; set; }

        [JsonPropertyName("state")] public string? State { get; set; }

        [JsonPropertyName("color")] public string? Color { get; set; }

        [JsonPropertyName("parks")]
        [JsonConverter(typeof(ParkingBaseParksConverter))]
        public List<ParkingBaseTicket?> Parks { get; set; } = new List<ParkingBaseTicket?>();
    }
}
