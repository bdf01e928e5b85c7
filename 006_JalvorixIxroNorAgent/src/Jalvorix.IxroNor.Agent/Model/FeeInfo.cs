/*
 * These classes model fee and charge-session data that is read and written as JSON. FeeInfo pairs
 * per-unit fee strings with a FeeUnit enum, and derives both a calculation base and a short unit
 * label from that enum. ChargeSession nests driver, site, station, charging, price and payment
 * records. Enums are marked to travel by name through System.Text.Json, while
 * ChargeCalculationInfo.Value carries a Newtonsoft.Json attribute, so the serializer in use
 * decides which attributes take effect. Timestamps stay as raw doubles, and ChargingInfo turns
 * their differences into TimeSpan values.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public class FeeInfo
{
    /// <summary>
    /// Fee amounts are kept as strings, so any numeric parsing and rounding happen wherever they
    /// are read.
    /// </summary>
    public string? FeePerUnit { get; set; }
    public string? FeeTaxExclusivePerUnit { get; set; }
    /// <summary>
    /// JsonStringEnumConverter makes the enum read and write as its member name, such as PER_HOUR,
    /// rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public FeeInfoFeeUnit FeeUnit { get; set; }
    public string CalculationBase
    {
        get
        {
            // PER_KWH maps to "Energy"; every other unit, including the enum's default value when
            // the field is absent, falls through to "Time".
            if (FeeUnit == FeeInfoFeeUnit.PER_KWH) return "Energy";
            return "Time";
        }
    }
    public string? FeeUnitStr
    {
        get
        {
            // Only PER_MINUTE and PER_HOUR get a label; PER_KWH and any other value give null, so
            // callers must handle a missing label.
            switch (FeeUnit)
            {
                case FeeInfoFeeUnit.PER_MINUTE:
                    return "min";
                case FeeInfoFeeUnit.PER_HOUR:
                    return "h";
                default:
                    return null;
            }
        }
    }
    public ChargeCalculationInfo? CalculationInfo { get; set; }
}

public class ChargeCalculationInfo
{
    public string? Frequency { get; set; }
    /// <summary>
    /// Required.DisallowNull and NullValueHandling.Ignore are honored only by Newtonsoft.Json;
    /// System.Text.Json does not read this attribute and maps the property by its own rules.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("value", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public double Value { get; set; }
    public string? Unit { get; set; }
}

public class ChargeSession
{
    public string? ChargeSessionID { get; set; }
    /// <summary>
    /// Session times stay as raw doubles; this class converts neither of them to a date.
    /// </summary>
    public double SessionStartTime { get; set; }
    public double SessionEndTime { get; set; }
    public string? Currency { get; set; }
    public string? SettlementCurrency { get; set; }
    /// <summary>
    /// The exchange rate is a string, so it is parsed, if at all, by whoever reads it.
    /// </summary>
    public string? ExchangeRate { get; set; }
    public Driver? Driver { get; set; }
    public ChargeSessionSiteInfo? SiteInfo { get; set; }
    public StationInfo? StationInfo { get; set; }
    public ChargingInfo? ChargingInfo { get; set; }
    public PriceBreakdown? PriceBreakdown { get; set; }
    public PaymentInfo? PaymentInfo { get; set; }
}

public class Driver
{
    public string? Email { get; set; }
}

public class ChargeSessionSiteInfo
{
    public string? SiteID { get; set; }
    public string? Name { get; set; }
    public string? Country { get; set; }
    public string? State { get; set; }
}

public class StationInfo
{
    public string? StationID { get; set; }
    public string? PortID { get; set; }
    /// <summary>
    /// AC/DC.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ChargingType ChargingType { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ConnectorType ConnectorType { get; set; }
    public string? SerialNumber { get; set; }
}

public class ChargingInfo
{
    /// <summary>
    /// secondes
    /// </summary>
    public double ChargeDuration { get; set; }

    /// <summary>
    /// The cast to long truncates before conversion, so a ChargeDuration of 125.9 gives 2 minutes 5
    /// seconds.
    /// </summary>
    public TimeSpan Duration => TimeSpan.FromSeconds((long)ChargeDuration);

    public double EnergyDelivered { get; set; }
    public double PlugInTime { get; set; }
    public double PlugOutTime { get; set; }
    /// <summary>
    /// The difference of the plug times is read as milliseconds, unlike ChargeDuration's seconds:
    /// PlugInTime 1000 and PlugOutTime 61000 give 60000 ms, one minute. Fractions are dropped, and
    /// a PlugOutTime earlier than PlugInTime yields a negative span.
    /// </summary>
    public TimeSpan PluggedInDuration => TimeSpan.FromMilliseconds((long)(PlugOutTime - PlugInTime));
    public double OccupancyStartTime { get; set; }
    public double OccupancyEndTime { get; set; }
    /// <summary>
    /// This uses the same millisecond arithmetic as PluggedInDuration; with both times unset the
    /// result is TimeSpan.Zero.
    /// </summary>
    public TimeSpan OccupancyDuration => TimeSpan.FromMilliseconds((long)(OccupancyEndTime - OccupancyStartTime));
}

public class PriceBreakdown
{
    public string? ConnectionFee { get; set; }
    public string? ChargingFee { get; set; }
    public string? OccupancyFee { get; set; }
    public string? Discount { get; set; }
    public string? TotalTax { get; set; }
    public bool TaxInclusive { get; set; }
    public string? Subtotal { get; set; }
}

public class PaymentInfo
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PaymentMethod Method { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PaymentGateway PaymentGateway { get; set; }
    /// <summary>
    /// Payment gateway token.
    /// </summary>
    public string? CreditCard { get; set; }
    /// <summary>
    /// Transaction value
    /// </summary>
    public string? TransactionValue { get; set; }
    /// <summary>
    /// Payment value
    /// </summary>
    public string? Payment { get; set; }
    /// <summary>
    /// Status (true = successed)
    /// </summary>
    public bool Status { get; set; }
    public string? PaymentGatewayFee { get; set; }
}
