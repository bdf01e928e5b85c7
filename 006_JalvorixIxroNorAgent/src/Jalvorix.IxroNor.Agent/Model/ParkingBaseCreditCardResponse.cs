/*
 * Models a card-payment result object as it appears in JSON through System.Text.Json. Each
 * property names its JSON key explicitly, so renaming a C# property leaves the wire format
 * unchanged. Every property is nullable and starts as null, so a key missing from the input stays
 * null. A missing key can therefore be told apart from a real zero, false or empty string.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseCreditCardResponse
    {
        /// <summary>
        /// The property keeps the name DateTime but holds a DateTimeOffset. System.Text.Json reads
        /// it only from ISO 8601 text and throws on other date formats.
        /// </summary>
        [JsonPropertyName("dateTime")] public DateTimeOffset? DateTime { get; set; } = null;

        /// <summary>
        /// Keys whose casing differs from the default pattern must keep their exact attribute text
        /// to keep matching the payload.
        /// </summary>
        [JsonPropertyName("transactionType")]
        public string? TransactionType { get; set; } = null;

        [JsonPropertyName("cardType")] public string? CardType { get; set; } = null;

        [JsonPropertyName("hostCode")] public string? HostCode { get; set; } = null;

        [JsonPropertyName("hostResponse")] public string? HostResponse { get; set; } = null;

        [JsonPropertyName("invoiceNumber")] public string? InvoiceNumber { get; set; } = null;

        [JsonPropertyName("transactionReferenceNumber")]
        public string? TransactionReferenceNumber { get; set; } = null;

        [JsonPropertyName("ecrReferenceNumber")]
        public string? EcrReferenceNumber { get; set; } = null;

        /// <summary>
        /// The attribute pins the key as "ecrTransactionID" with a capital ID, while the C# name
        /// uses Id.
        /// </summary>
        [JsonPropertyName("ecrTransactionID")] public string? EcrTransactionId { get; set; } = null;

        [JsonPropertyName("applicationLabel")] public string? ApplicationLabel { get; set; } = null;

        [JsonPropertyName("entryMethod")] public string? EntryMethod { get; set; } = null;

        [JsonPropertyName("approvalCode")] public string? ApprovalCode { get; set; } = null;

        /// <summary>
        /// The amounts are decimal rather than double, so currency values such as 12.34 keep their
        /// exact digits.
        /// </summary>
        [JsonPropertyName("transactionAmount")]
        public decimal? TransactionAmount { get; set; } = null;

        [JsonPropertyName("authorizedAmount")]
        public decimal? AuthorizedAmount { get; set; } = null;

        [JsonPropertyName("remainingBalance")]
        public decimal? RemainingBalance { get; set; } = null;

        [JsonPropertyName("cardholderName")] public string? CardholderName { get; set; } = null;

        [JsonPropertyName("signature")] public string? Signature { get; set; } = null;

        /// <summary>
        /// This flag and the other bool? fields are three-state: null means the key was absent,
        /// which differs from an explicit false.
        /// </summary>
        [JsonPropertyName("signatureRequired")]
        public bool? SignatureRequired { get; set; } = null;

        [JsonPropertyName("cardPresent")] public bool? CardPresent { get; set; } = null;

        [JsonPropertyName("message")] public string? Message { get; set; } = null;

        [JsonPropertyName("terminalReferenceNumber")]
        public string? TerminalReferenceNumber { get; set; } = null;

        [JsonPropertyName("token")] public string? Token { get; set; } = null;

        [JsonPropertyName("batchNum")] public string? BatchNum { get; set; } = null;

        [JsonPropertyName("batchRefNum")] public string? BatchRefNum { get; set; } = null;

        [JsonPropertyName("cardCodeResult")] public string? CardCodeResult { get; set; } = null;

        [JsonPropertyName("cardCodeResultCode")]
        public string? CardCodeResultCode { get; set; } = null;

        [JsonPropertyName("conversionRate")] public decimal? ConversionRate { get; set; } = null;

        [JsonPropertyName("convertedAmount")]
        public decimal? ConvertedAmount { get; set; } = null;

        [JsonPropertyName("convertedAmountCurrency")]
        public string? ConvertedAmountCurrency { get; set; } = null;

        [JsonPropertyName("avsResult")] public string? AvsResult { get; set; } = null;

        [JsonPropertyName("avsResultCode")] public string? AvsResultCode { get; set; } = null;

        /// <summary>
        /// Null here means the response did not report duplicate status at all.
        /// </summary>
        [JsonPropertyName("isDuplicate")] public bool? IsDuplicate { get; set; } = null;

        [JsonPropertyName("vpasResultCode")] public string? VpasResultCode { get; set; } = null;

        [JsonPropertyName("profilerReason")] public string? ProfilerReason { get; set; } = null;

        [JsonPropertyName("profilerResponse")] public string? ProfilerResponse { get; set; } = null;

        [JsonPropertyName("profilerScore")] public string? ProfilerScore { get; set; } = null;

        [JsonPropertyName("error")] public string? Error { get; set; } = null;

        [JsonPropertyName("errorCode")] public string? ErrorCode { get; set; } = null;

        [JsonPropertyName("customerIpAddress")]
        public string? CustomerIpAddress { get; set; } = null;

        [JsonPropertyName("customerElectronicSignature")]
        public string? CustomerElectronicSignature { get; set; } = null;

        [JsonPropertyName("paymentMethodDocumentId")]
        public string? PaymentMethodDocumentId { get; set; } = null;

        [JsonPropertyName("mid")] public string? Mid { get; set; } = null;

        [JsonPropertyName("cvvResultCode")] public string? CvvResultCode { get; set; } = null;

        /// <summary>
        /// Batch and funding times parse as DateTimeOffset under the same ISO 8601 rule as the
        /// top-level DateTime.
        /// </summary>
        [JsonPropertyName("batchDateTime")] public DateTimeOffset? BatchDateTime { get; set; } = null;

        [JsonPropertyName("fundingDateTime")]
        public DateTimeOffset? FundingDateTime { get; set; } = null;

        [JsonPropertyName("batchId")] public string? BatchId { get; set; } = null;

        [JsonPropertyName("fundingId")] public string? FundingId { get; set; } = null;

        /// <summary>
        /// This fee is a separate nullable decimal. Nothing in this class adds it to any other
        /// amount.
        /// </summary>
        [JsonPropertyName("ccFee")] public decimal? CcFee { get; set; } = null;

        [JsonPropertyName("signatureImageFormat")]
        public string? SignatureImageFormat { get; set; } = null;

        [JsonPropertyName("ecommerce")] public string? Ecommerce { get; set; } = null;

        [JsonPropertyName("tokenExpired")] public bool? TokenExpired { get; set; } = null;

        [JsonPropertyName("paymentServiceType")]
        public string? PaymentServiceType { get; set; } = null;

        /// <summary>
        /// Values must be JSON strings: System.Text.Json throws if a user field arrives as a number
        /// or an object.
        /// </summary>
        [JsonPropertyName("userFields")]
        public Dictionary<string, string>? UserFields { get; set; } = null;

        /// <summary>
        /// This refund figure stays independent of TransactionAmount and AuthorizedAmount; no
        /// property here derives one from another.
        /// </summary>
        [JsonPropertyName("refundedAmount")]
        public decimal? RefundedAmount { get; set; } = null;

        /// <summary>
        /// These short-named fields map to lowercase keys of the same spelling and are all kept as
        /// plain strings.
        /// </summary>
        [JsonPropertyName("pan")] public string? Pan { get; set; } = null;

        [JsonPropertyName("exp")] public string? Exp { get; set; } = null;

        [JsonPropertyName("aid")] public string? Aid { get; set; } = null;

        [JsonPropertyName("iad")] public string? Iad { get; set; } = null;

        [JsonPropertyName("arqc")] public string? Arqc { get; set; } = null;

        [JsonPropertyName("tsi")] public string? Tsi { get; set; } = null;

        [JsonPropertyName("tvr")] public string? Tvr { get; set; } = null;

        [JsonPropertyName("cvm")] public string? Cvm { get; set; } = null;

        [JsonPropertyName("tc")] public string? Tc { get; set; } = null;

        [JsonPropertyName("atc")] public string? Atc { get; set; } = null;
    }
}
