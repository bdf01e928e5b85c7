namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class AmanoOneExecuteActionResponse : Response
{
    public string? ResponseContent { get; set; }
}

public class AmanoOneGetActionsResponse : Response
{
    public List<AmanoOneSpecificAction> Actions { get; set; } = new List<AmanoOneSpecificAction>();
}

public class AmanoOneSearchTicketResponse : Response
{
    public IEnumerable<AmanoOneSearchTicketResultItem> Collection { get; set; } = new List<AmanoOneSearchTicketResultItem>();
}

public class AmanoOneDSDResponse : Response
{
}

public class AmanoOneSearchTicketResultItem
{
    public string Type { get; set; } = string.Empty;

    public string? Credential { get; set; }

    public string? Status { get; set; }

    public string? EntryTime { get; set; }

    public string? PaidTime { get; set; }

    public string? AccessHolderId { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? IOStatus { get; set; }

    public string? LastActivity { get; set; }

    public string? Mode { get; set; }

    public string? Company { get; set; }

    public string? AccessGroupName { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public List<SearchResultContact> PhoneNumbers { get; set; } = new List<SearchResultContact>();

    public List<SearchResultContact> Emails { get; set; } = new List<SearchResultContact>();

    public List<SearchResultAddress> Addresses { get; set; } = new List<SearchResultAddress>();
}

public class SearchResultContact
{
    public string? Value { get; set; }

    public bool IsPrimary { get; set; }
}

public class SearchResultAddress
{
    public string? PostalCode { get; set; }

    public string? State { get; set; }

    public string? City { get; set; }

    public string? AddressLine1 { get; set; }

    public string? AddressLine2 { get; set; }

    public bool IsPrimary { get; set; }
}
