namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GrmFlashParcsTicket
{
    public Guid TicketId { get; set; }

    public string? TicketNumber { get; set; }

    public string? CustomerName { get; set; }

    public string? PhoneNumber { get; set; }

    public DateTime? Arrived { get; set; }

    public DateTime? Departed { get; set; }
}

public class TibaTicketInfo
{
    public int Id { get; set; }

    public decimal? TotalDiscounts { get; set; }

    public DateTime? ConvertedEntryDateTime { get; set; }

    public string? LicensePlate { get; set; }
}

public class TicketInfo
{
}

public class TicketInfoResponse : Response
{
    public List<GrmFlashParcsTicket> Tickets { get; set; } = new List<GrmFlashParcsTicket>();

    public List<TibaTicketInfo> TibaTicket { get; set; } = new List<TibaTicketInfo>();

    public TicketInfo? TicketInfo { get; set; }
}

public class TibaMonthliesListItem
{
    public string? MonthlyID { get; set; }
}

public class TibaMonthlyDetails
{
    public string? MonthlyID { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? CompanyID { get; set; }

    public string? CompanyName { get; set; }

    public string? MonthlyPrice { get; set; }

    public string? RateID { get; set; }

    public string? PassBackFlag { get; set; }
}

public class FlashParcsMonthlyAccount
{
    public Guid? MonthlyAccountID { get; set; }
}

public class FlashParcsMonthlyAccountDetails
{
    public Guid MonthlyAccountID { get; set; }
}
