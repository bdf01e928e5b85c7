namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of an IPParking parker.</summary>
public class IPParkingMappingData
{
    public IPParkingMappingParkerInfo? ParkerInfo { get; set; }
}

public class IPParkingMappingParkerInfo
{
    public int Identification { get; set; }

    public string? Name { get; set; }

    public string? Status { get; set; }

    public string? EntryTerminal { get; set; }

    public string? Facility { get; set; }

    public bool IsPresent { get; set; }

    public DateTime? StartValidity { get; set; }

    public DateTime? EndValidity { get; set; }

    public DateTime? EntryTime { get; set; }

    public decimal? AmountDue { get; set; }

    public IPParkingMappingCard? Card { get; set; }

    public IPParkingMappingLicensePlate? LicensePlate { get; set; }
}

public class IPParkingMappingCard
{
    public string? ExternalNumber { get; set; }

    public string? InternalNumber { get; set; }

    public string? Publisher { get; set; }

    public string? RegistrationCode { get; set; }

    public DateTime? StartValidity { get; set; }

    public DateTime? EndValidity { get; set; }

    public int? Medium { get; set; }

    public int? Status { get; set; }

    public bool IsInternalNumberEncrypted { get; set; }
}

public class IPParkingMappingLicensePlate
{
    public string? Country { get; set; }

    public string? Number { get; set; }

    public int? Status { get; set; }

    public DateTime? StartValidity { get; set; }

    public DateTime? EndValidity { get; set; }
}
