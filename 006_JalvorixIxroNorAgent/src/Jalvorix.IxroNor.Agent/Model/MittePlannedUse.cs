/*
 * MittePlannedUse models a planned use with a time window, amount, currency, issuer and a
 * credentials array. Each credential-named property returns the identifier of the first credential
 * whose Type equals that property's type string.
 */
using System;
using System.Linq;

namespace Jalvorix.IxroNor.Agent.Model;

public class MittePlannedUse
{
    public string Id { get; set; }
    public string FacilityId { get; set; }
    public DateTimeOffset EstimatedStart { get; set; }
    public DateTimeOffset EstimatedEnd { get; set; }
    public MitteCredentials[] Credentials { get; set; } = [];
    public string? Status { get; set; }
    public string? ExternalId { get; set; }
    public string Currency { get; set; }
    public decimal Amount { get; set; }
    public string IssuerName { get; set; }
    public DateTimeOffset IssuanceTime { get; set; }
    
    public string? LicensePlate => GetCredentialsValueByType("LICENSE_PLATE");
    
    public string? Ticket => GetCredentialsValueByType("TICKET");
    
    public string? Barcode => GetCredentialsValueByType("BARCODE");
    
    public string? Eticket => GetCredentialsValueByType("E_TICKET");
    
    public string? Bluetooth => GetCredentialsValueByType("BLUETOOTH");
    
    public string? Permit => GetCredentialsValueByType("PERMIT");
    
    public string? QrCode => GetCredentialsValueByType("QR_CODE");

    private string? GetCredentialsValueByType(string type)
    {
        // Matching is exact and case-sensitive, and duplicates resolve to the first entry. For
        // example, two TICKET entries "A1" then "B2" give "A1", and no match gives null.
        // Credentials starts as an empty array rather than null.
        return Credentials
            .Where(x => x.Type == type)
            .Select(x => x.LocalIdentifier)
            .FirstOrDefault();
    }
}
