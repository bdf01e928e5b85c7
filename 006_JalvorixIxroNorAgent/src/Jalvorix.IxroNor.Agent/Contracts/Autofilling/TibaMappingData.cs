namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of the Tiba revenue-control actions.</summary>
public class TibaMappingData
{
    public string? TicketNumber { get; set; }

    public string? Price { get; set; }

    public TibaMonthlyPassMappingData? MonthlyPass { get; set; }
}

public class TibaMonthlyPassMappingData
{
    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? CompanyID { get; set; }

    public string? CompanyName { get; set; }

    public string? MonthlyID { get; set; }

    public string? MonthlyPrice { get; set; }

    public string? RateID { get; set; }
}
