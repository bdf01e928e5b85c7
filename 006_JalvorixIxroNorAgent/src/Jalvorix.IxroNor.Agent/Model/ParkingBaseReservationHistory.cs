/*
 * Holds a snapshot of a reservation in JSON, combining garage and vendor ids, price, check-in and
 * check-out time windows, customer contact details, vehicle, callback URLs for void, check-in and
 * check-out, and a list of channels.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
	public class ParkingBaseReservationHistory
	{
		[JsonPropertyName("garageId")]
		public string GarageId { get; set; }
		[JsonPropertyName("vendorReservationId")]
		public string VendorReservationId { get; set; }
		/// <summary>
		/// Value is a non-nullable decimal, unlike ExpectedRate, so a missing value field reads as
		/// 0 and a JSON null makes deserialization fail.
		/// </summary>
		[JsonPropertyName("value")]
		public decimal Value { get; set; }
		/// <summary>
		/// The four time bounds are independent nullable instants, and nothing here checks that an
		/// after-time precedes its matching before-time.
		/// </summary>
		[JsonPropertyName("checkoutBeforeTime")]
		public DateTimeOffset? CheckoutBeforeTime { get; set; }
		[JsonPropertyName("checkinBeforeTime")]
		public DateTimeOffset? CheckinBeforeTime { get; set; }
		[JsonPropertyName("checkinAfterTime")]
		public DateTimeOffset? CheckinAfterTime { get; set; }
		[JsonPropertyName("checkoutAfterTime")]
		public DateTimeOffset? CheckoutAfterTime { get; set; }
		[JsonPropertyName("customerName")]
		public string CustomerName { get; set; }
		[JsonPropertyName("customerEmail")]
		public string CustomerEmail { get; set; }
		[JsonPropertyName("customerPhone")]
		public string CustomerPhone { get; set; }
		[JsonPropertyName("sendNotification")]
		public bool? SendNotification { get; set; }
		[JsonPropertyName("vehicleInfo")]
		public ParkingBaseVehicleInfo VehicleInfo { get; set; }
		[JsonPropertyName("overSizeFeePaid")]
		public bool? OverSizeFeePaid { get; set; }
		/// <summary>
		/// The JSON names end in upper-case URL while the properties use Url. JsonPropertyName
		/// keeps the wire spelling, which matters because name matching is case-sensitive by
		/// default.
		/// </summary>
		[JsonPropertyName("voidCallBackURL")]
		public string VoidCallBackUrl { get; set; }
		[JsonPropertyName("checkinCallBackURL")]
		public string CheckinCallBackUrl { get; set; }
		[JsonPropertyName("checkoutCallBackURL")]
		public string CheckoutCallBackUrl { get; set; }
		[JsonPropertyName("maxStay")]
		public int? MaxStay { get; set; }
		[JsonPropertyName("rateName")]
		public string RateName { get; set; }
		[JsonPropertyName("reservationType")]
		public string ReservationType { get; set; }
		[JsonPropertyName("timestamp")]
		public DateTimeOffset? Timestamp { get; set; }
		[JsonPropertyName("expectedRate")]
		public decimal? ExpectedRate { get; set; }
		[JsonPropertyName("expectedRateMessage")]
		public string ExpectedRateMessage { get; set; }
		/// <summary>
		/// Channels stays null when the field is absent, so callers that iterate it must check for
		/// null first.
		/// </summary>
		[JsonPropertyName("channels")]
		public List<string> Channels { get; set; }
	}
}
