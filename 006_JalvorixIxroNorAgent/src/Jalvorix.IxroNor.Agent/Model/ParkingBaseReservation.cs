/*
 * Models a reservation record as it appears in JSON through System.Text.Json. It nests metadata,
 * vehicle details, a check result, card-payment responses, history, discounts, credentials and
 * payments. Every mapped property names its JSON key explicitly and starts as null, so absent keys
 * stay null and renaming a C# property leaves the wire format unchanged. AmountPaidSum is the only
 * computed member. It totals the payments list and is kept out of serialization.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    /// <summary>
    /// The class is sealed, so no subclass can add or override members.
    /// </summary>
    public sealed class ParkingBaseReservation
    {
        /// <summary>
        /// Metadata is a nested ParkingBaseMetadata object and is null when the key is missing.
        /// </summary>
        [JsonPropertyName("metadata")] public ParkingBaseMetadata? Metadata { get; set; } = null;

        [JsonPropertyName("reservationId")] public string? ReservationId { get; set; } = null;

        [JsonPropertyName("company")] public string? Company { get; set; } = null;

        [JsonPropertyName("garageId")] public string? GarageId { get; set; } = null;

        /// <summary>
        /// Null means the key was absent, which differs from a present but empty list.
        /// </summary>
        [JsonPropertyName("channels")] public List<string>? Channels { get; set; } = null;

        [JsonPropertyName("vendorReservationId")]
        public string? VendorReservationId { get; set; } = null;

        [JsonPropertyName("vendorName")] public string? VendorName { get; set; } = null;

        /// <summary>
        /// This stored value is separate from AmountPaidSum; nothing in this class compares or
        /// reconciles the two.
        /// </summary>
        [JsonPropertyName("value")] public decimal? Value { get; set; } = null;

        /// <summary>
        /// Marked JsonIgnore, this member is neither written out nor read in; it is recomputed from
        /// Payments on every access.
        /// </summary>
        [JsonIgnore]
        public decimal AmountPaidSum => Payments?.Sum(payment => payment?.Value ?? 0) ?? 0;

        [JsonPropertyName("customerName")] public string? CustomerName { get; set; } = null;

        [JsonPropertyName("customerEmail")] public string? CustomerEmail { get; set; } = null;

        [JsonPropertyName("customerPhone")] public string? CustomerPhone { get; set; } = null;

        [JsonPropertyName("parkingAddress")] public string? ParkingAddress { get; set; } = null;

        /// <summary>
        /// Vehicle details arrive as a nested object whose fields are all nullable.
        /// </summary>
        [JsonPropertyName("vehicleInfo")] public ParkingBaseVehicleInfo? VehicleInfo { get; set; } = null;
        [JsonPropertyName("overSizeFeePaid")] public bool? OverSizeFeePaid { get; set; } = null;

        [JsonPropertyName("overSizeFee")] public decimal? OverSizeFee { get; set; } = null;

        /// <summary>
        /// The four window bounds and the actual check-in and check-out times are kept as separate
        /// nullable offsets; no property here compares them.
        /// </summary>
        [JsonPropertyName("checkinBeforeTime")]
        public DateTimeOffset? CheckinBeforeTime { get; set; } = null;

        [JsonPropertyName("checkinAfterTime")] public DateTimeOffset? CheckinAfterTime { get; set; } = null;

        [JsonPropertyName("checkoutBeforeTime")]
        public DateTimeOffset? CheckoutBeforeTime { get; set; } = null;

        [JsonPropertyName("checkoutAfterTime")]
        public DateTimeOffset? CheckoutAfterTime { get; set; } = null;

        [JsonPropertyName("checkinTime")] public DateTimeOffset? CheckinTime { get; set; } = null;

        [JsonPropertyName("checkoutTime")] public DateTimeOffset? CheckoutTime { get; set; } = null;

        /// <summary>
        /// MaxStay is an integer and stays null when absent.
        /// </summary>
        [JsonPropertyName("maxStay")] public int? MaxStay { get; set; } = null;

        /// <summary>
        /// Callback addresses are stored as plain strings; nothing in this class parses or
        /// validates them.
        /// </summary>
        [JsonPropertyName("voidCallBackURL")] public string? VoidCallBackUrl { get; set; } = null;

        [JsonPropertyName("checkinCallBackURL")]
        public string? CheckinCallBackUrl { get; set; } = null;

        [JsonPropertyName("checkoutCallBackURL")]
        public string? CheckoutCallBackUrl { get; set; } = null;

        [JsonPropertyName("active")] public bool? Active { get; set; } = null;

        [JsonPropertyName("status")] public string? Status { get; set; } = null;

        /// <summary>
        /// Result holds the nested check outcome, such as its entry and exit flags and amounts due.
        /// </summary>
        [JsonPropertyName("result")] public ParkingBaseReservationResult? Result { get; set; } = null;

        [JsonPropertyName("reservationType")] public string? ReservationType { get; set; } = null;

        [JsonPropertyName("rateName")] public string? RateName { get; set; } = null;

        [JsonPropertyName("googlePassToken")] public string? GooglePassToken { get; set; } = null;

        [JsonPropertyName("garageName")] public string? GarageName { get; set; } = null;

        [JsonPropertyName("garageAddress")] public string? GarageAddress { get; set; } = null;

        [JsonPropertyName("garageCity")] public string? GarageCity { get; set; } = null;

        [JsonPropertyName("garageState")] public string? GarageState { get; set; } = null;

        [JsonPropertyName("garageZip")] public string? GarageZip { get; set; } = null;

        [JsonPropertyName("garagePhone")] public string? GaragePhone { get; set; } = null;

        /// <summary>
        /// Coordinates use double, unlike the monetary fields, which use decimal.
        /// </summary>
        [JsonPropertyName("garageLatitude")] public double? GarageLatitude { get; set; } = null;

        [JsonPropertyName("garageLongitude")] public double? GarageLongitude { get; set; } = null;

        [JsonPropertyName("preventRefund")] public bool? PreventRefund { get; set; } = null;

        /// <summary>
        /// The model keeps both a single card response and a list of them; this class never links
        /// or syncs the two.
        /// </summary>
        [JsonPropertyName("creditCardResponse")]
        public ParkingBaseCreditCardResponse? CreditCardResponse { get; set; } = null;

        [JsonPropertyName("creditCardResponses")]
        public List<ParkingBaseCreditCardResponse>? CreditCardResponses { get; set; } = null;

        [JsonPropertyName("lastUpdated")] public DateTimeOffset? LastUpdated { get; set; } = null;

        [JsonPropertyName("appliedDateTime")] public DateTimeOffset? AppliedDateTime { get; set; } = null;

        /// <summary>
        /// History entries deserialize into ParkingBaseReservationHistory objects; the list is null
        /// when the key is absent.
        /// </summary>
        [JsonPropertyName("reservationHistory")]
        public List<ParkingBaseReservationHistory>? ReservationHistory { get; set; } = null;

        [JsonPropertyName("expectedRate")] public decimal? ExpectedRate { get; set; } = null;

        [JsonPropertyName("expectedRateMessage")]
        public string? ExpectedRateMessage { get; set; } = null;

        [JsonPropertyName("userId")] public string? UserId { get; set; } = null;

        [JsonPropertyName("ccFee")] public decimal? CcFee { get; set; } = null;

        [JsonPropertyName("reservationDiscountInfo")]
        public ParkingBaseReservationDiscountInfo? ReservationDiscountInfo { get; set; } = null;

        [JsonPropertyName("accountId")] public string? AccountId { get; set; } = null;

        [JsonPropertyName("externalConfig")] public ParkingBaseExternalConfig? ExternalConfig { get; set; } = null;

        [JsonPropertyName("mode")] public string? Mode { get; set; } = null;

        /// <summary>
        /// Credentials and access groups are lists of nested objects, each null when its key is
        /// absent.
        /// </summary>
        [JsonPropertyName("credentials")] public List<ParkingBaseCredential>? Credentials { get; set; } = null;

        [JsonPropertyName("accessGroups")] public List<ParkingBaseAccessGroup>? AccessGroups { get; set; } = null;

        [JsonPropertyName("eventId")] public string? EventId { get; set; } = null;

        [JsonPropertyName("eventName")] public string? EventName { get; set; } = null;

        [JsonPropertyName("userAddress")] public ParkingBaseUserAddress? UserAddress { get; set; } = null;

        [JsonPropertyName("chargeAccountId")]
        public string? ChargeAccountId { get; set; } = null;

        [JsonPropertyName("chargeAccountName")]
        public string? ChargeAccountName { get; set; } = null;

        [JsonPropertyName("chargeAmount")] public decimal? ChargeAmount { get; set; } = null;

        [JsonPropertyName("deviceId")] public string? DeviceId { get; set; } = null;
        /// <summary>
        /// This list feeds AmountPaidSum, so any change to its element type must keep a Value
        /// member that the sum can read.
        /// </summary>
        [JsonPropertyName("payments")]
        public List<ParkingBasePayment>? Payments { get; set; } = null;

        [JsonPropertyName("cbRevId")] public string? CbRevId { get; set; } = null;

        /// <summary>
        /// The key is "_id" with a leading underscore, which the attribute must keep for the field
        /// to bind.
        /// </summary>
        [JsonPropertyName("_id")] public string? Id { get; set; } = null;
        /// <summary>
        /// The JSON key "class" binds to the property Class.
        /// </summary>
        [JsonPropertyName("class")]
        public string? Class { get; set; } = null;
    }
}
