/*
 * Holds vehicle and driver details, each bound to a fixed camelCase JSON key. All fields start as
 * null and stay null when their key is absent.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseVehicleInfo
    {
        [JsonPropertyName("vehicleMake")] public string? VehicleMake { get; set; } = null;

        [JsonPropertyName("vehicleModel")] public string? VehicleModel { get; set; } = null;

        [JsonPropertyName("vehicleState")] public string? VehicleState { get; set; } = null;

        [JsonPropertyName("vehicleColor")] public string? VehicleColor { get; set; } = null;

        [JsonPropertyName("vehicleLicensePlate")]
        public string? VehicleLicensePlate { get; set; } = null;

        [JsonPropertyName("vehicleName")] public string? VehicleName { get; set; } = null;

        /// <summary>
        /// The year is a string, so System.Text.Json throws if the payload sends it as a bare JSON
        /// number.
        /// </summary>
        [JsonPropertyName("vehicleYear")] public string? VehicleYear { get; set; } = null;

        [JsonPropertyName("vehicleVin")] public string? VehicleVin { get; set; } = null;

        [JsonPropertyName("vehicleBody")] public string? VehicleBody { get; set; } = null;

        /// <summary>
        /// Height and length are decimals with no unit recorded here.
        /// </summary>
        [JsonPropertyName("height")] public decimal? Height { get; set; } = null;

        [JsonPropertyName("length")] public decimal? Length { get; set; } = null;

        [JsonPropertyName("oversizeType")] public string? OversizeType { get; set; } = null;

        /// <summary>
        /// Name and phone fields sit on the vehicle record itself, apart from any customer fields
        /// on the reservation.
        /// </summary>
        [JsonPropertyName("firstName")] public string? FirstName { get; set; } = null;

        [JsonPropertyName("lastName")] public string? LastName { get; set; } = null;

        [JsonPropertyName("phone")] public string? Phone { get; set; } = null;
    }
}
