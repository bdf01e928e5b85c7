/*
 * MitteSession models an actual session with start, end, state, currency, total, payments,
 * planned-use ids and credentials. It exposes the same per-type credential lookups as the
 * planned-use model.
 */
using System;
using System.Linq;

namespace Jalvorix.IxroNor.Agent.Model;

public class MitteSession
{
    public string Id { get; set; }
    public string FacilityId { get; set; }
    public DateTimeOffset ActualStart { get; set; }
    public DateTimeOffset ActualEnd { get; set; }
    public string CurrentState { get; set; }
    public string Currency { get; set; }
    public decimal TotalAmount { get; set; }

    public string? LicensePlate => GetCredentialsValueByType("LICENSE_PLATE");

    public string? Ticket => GetCredentialsValueByType("TICKET");

    public string? Barcode => GetCredentialsValueByType("BARCODE");
    
    public string? Eticket => GetCredentialsValueByType("E_TICKET");
    
    public string? Bluetooth => GetCredentialsValueByType("BLUETOOTH");
    
    public string? Permit => GetCredentialsValueByType("PERMIT");
    
    public string? QrCode => GetCredentialsValueByType("QR_CODE");
    
    public MittePayment[]? Payments { get; set; }
    /// <summary>
    /// Planned uses are held only as string identifiers, not as objects.
    /// </summary>
    public string[]? PlannedUses { get; set; }
    public MitteCredentials[]? Credentials { get; set; }

    private string? GetCredentialsValueByType(string type)
    {
        // Unlike the planned-use lookup, Credentials here is nullable with no default. The ?.
        // therefore makes every credential property return null when the array is missing, and
        // also when no Type matches exactly. When several credentials match, the first array
        // element wins.
        return Credentials?
            .Where(x => x.Type == type)
            .Select(x => x.LocalIdentifier)
            .FirstOrDefault();
    }
}

public class MitteCredentials
{
    public string LocalIdentifier { get; set; }
    public string Type { get; set; }
}

public class MittePayment
{
    public string IssuerName { get; set; }
    public DateTimeOffset DateCollected { get; set; }
    public string Currency { get; set; }
    public decimal Amount { get; set; }
}
