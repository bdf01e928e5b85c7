namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of an Amano One credential.</summary>
public class AmanoOneMappingData
{
    public AmanoOneMappingCredentialInfo? CredentialInfo { get; set; }
}

public class AmanoOneMappingCredentialInfo
{
    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? Company { get; set; }

    public string? AccessGroupName { get; set; }

    public string? Phone { get; set; }

    public string? Email { get; set; }

    public string? Address { get; set; }

    public string? Credential { get; set; }

    public string? EntryTime { get; set; }

    public string? PaidTime { get; set; }
}
