/*
 * Holds one reservation row with revenue amounts as decimals and times as DateTimeOffset values,
 * and joins first and last name into a display name.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class OcraReservation
{
    public int LocationId { get; set; }
    /// <summary>
    /// A null name part concatenates as an empty string, so Client is never null; with both parts
    /// null it is a single space.
    /// </summary>
    public string? Client => FirstName + " " + LastName;
    public string? Status { get; set; }
    public string? TransactionId { get; set; }
    public DateTimeOffset TransactionDate { get; set; }
    public DateTimeOffset StartTime { get; set; }
    public DateTimeOffset EndTime { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? LicensePlate { get; set; }
    public decimal GrossRevenue { get; set; }
    public decimal NetRevenue { get; set; }
    public string? Product { get; set; }
    public string? Vertical { get; set; }
    public string? Barcode { get; set; }
}
