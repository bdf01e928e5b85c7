/*
 * Models one payment record in JSON as a shared header (time, type, value, tax and work day) plus
 * one nested object per payment method: account, credit card, hotel, validation, cash and check.
 * Nearly every scalar is nullable, so an absent JSON field stays null rather than becoming zero or
 * false.
 */
using System;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
	public class ParkingBasePayment
	{
		[JsonPropertyName("timestamp")]
		public DateTimeOffset? Timestamp { get; set; }
		[JsonPropertyName("account")]
		public ParkingBasePaymentAccount Account { get; set; }
		[JsonPropertyName("creditCard")]
		public ParkingBaseCreditCardResponse CreditCard { get; set; }
		[JsonPropertyName("hotel")]
		public ParkingBaseHotelPayment Hotel { get; set; }
		[JsonPropertyName("paymentType")]
		public string PaymentType { get; set; }
		[JsonPropertyName("validation")]
		public ParkingBasePaymentValidation Validation { get; set; }
		/// <summary>
		/// Value is a decimal, so amounts keep exact cents, and null means the field was absent or
		/// null rather than zero.
		/// </summary>
		[JsonPropertyName("value")]
		public decimal? Value { get; set; }
		[JsonPropertyName("laneNumber")]
		public int? LaneNumber { get; set; }
		[JsonPropertyName("cash")]
		public ParkingBaseCashPayment Cash { get; set; }
		[JsonPropertyName("check")]
		public ParkingBaseCheckPayment Check { get; set; }
		[JsonPropertyName("notes")]
		public string Notes { get; set; }
		[JsonPropertyName("depositDate")]
		public DateTimeOffset? DepositDate { get; set; }
		[JsonPropertyName("fundingDate")]
		public DateTimeOffset? FundingDate { get; set; }
		[JsonPropertyName("taxRate")]
		public decimal? TaxRate { get; set; }
		[JsonPropertyName("taxCategory")]
		public string TaxCategory { get; set; }
		[JsonPropertyName("transactionDocumentId")]
		public string TransactionDocumentId { get; set; }
		/// <summary>
		/// RatePosted and RatePostingPending are separate nullable flags, and nothing here ties
		/// them together, so each can be true, false or missing on its own.
		/// </summary>
		[JsonPropertyName("ratePosted")]
		public bool? RatePosted { get; set; }
		/// <summary>
		/// WorkDay is the only non-nullable date on the payment: a JSON null makes deserialization
		/// throw, and a missing field leaves DateTime.MinValue.
		/// </summary>
		[JsonPropertyName("workDay")]
		public DateTime WorkDay { get; set; }
		[JsonPropertyName("documentId")]
		public string DocumentId { get; set; }
		[JsonPropertyName("ratePostingPending")]
		public bool? RatePostingPending { get; set; }
	}
	public class ParkingBaseHotelPayment
	{
		[JsonPropertyName("hotelId")]
		public string HotelId { get; set; }
		[JsonPropertyName("hotelName")]
		public string HotelName { get; set; }
		[JsonPropertyName("hotelRoom")]
		public string HotelRoom { get; set; }
		[JsonPropertyName("hotelNote")]
		public string HotelNote { get; set; }
		[JsonPropertyName("customerName")]
		public string CustomerName { get; set; }
		[JsonPropertyName("hotelTicket")]
		public string HotelTicket { get; set; }
		/// <summary>
		/// GuestRate is non-nullable, so an omitted guestRate reads as 0 and a JSON null fails
		/// deserialization.
		/// </summary>
		[JsonPropertyName("guestRate")]
		public decimal GuestRate { get; set; }
	}
	public class ParkingBaseCashPayment
	{
		[JsonPropertyName("depositId")]
		public string DepositId { get; set; }
		[JsonPropertyName("fundingId")]
		public string FundingId { get; set; }
		[JsonPropertyName("depositDateTime")]
		public DateTimeOffset? DepositDateTime { get; set; }
		[JsonPropertyName("fundingDateTime")]
		public DateTimeOffset? FundingDateTime { get; set; }
	}
	/// <summary>
	/// Check payments repeat the cash deposit and funding fields and add only the check number. The
	/// two classes share no base type, so a change to one must be copied to the other.
	/// </summary>
	public class ParkingBaseCheckPayment
	{
		[JsonPropertyName("depositId")]
		public string DepositId { get; set; }
		[JsonPropertyName("fundingId")]
		public string FundingId { get; set; }
		[JsonPropertyName("depositDateTime")]
		public DateTimeOffset? DepositDateTime { get; set; }
		[JsonPropertyName("fundingDateTime")]
		public DateTimeOffset? FundingDateTime { get; set; }
		[JsonPropertyName("checkNumber")]
		public string CheckNumber { get; set; }
	}
}
