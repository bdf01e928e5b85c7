/*
 * Carries a reservation discount: the code applied, the special rate it maps to, and the totals
 * before and after. Both totals are nullable, so a missing value is not zero.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
	public class ParkingBaseReservationDiscountInfo
	{
		[JsonPropertyName("code")]
		public string Code { get; set; }
		[JsonPropertyName("specialRateId")]
		public string SpecialRateId { get; set; }
		[JsonPropertyName("specialRateName")]
		public string SpecialRateName { get; set; }
		[JsonPropertyName("originalTotal")]
		public decimal? OriginalTotal { get; set; }
		[JsonPropertyName("discountedTotal")]
		public decimal? DiscountedTotal { get; set; }
	}
}
