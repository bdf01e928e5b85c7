namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of a Parkchirp enforcement transaction.</summary>
public class ParkChirpMappingData
{
    public string? TransactionId { get; set; }

    public string? Type { get; set; }

    public string? LicensePlateNumber { get; set; }

    public string? LicensePlateState { get; set; }

    public string? Make { get; set; }

    public string? Model { get; set; }

    public string? Color { get; set; }

    public string? Decal { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public ParkChirpParkerMappingData? Parker { get; set; }

    public ParkChirpSubscriptionMappingData? Subscription { get; set; }
}

public class ParkChirpParkerMappingData
{
    public string? Id { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }
}

public class ParkChirpSubscriptionMappingData
{
    public string? Id { get; set; }

    public string? AccountId { get; set; }

    public string? SubscriptionName { get; set; }
}
