namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of an Inex licence-plate read.</summary>
public class InexMappingData
{
    public string? TransactionId { get; set; }

    public string? LicensePlateNumber { get; set; }

    public string? LicensePlateState { get; set; }

    public DateTime TransactionTimestamp { get; set; }
}
