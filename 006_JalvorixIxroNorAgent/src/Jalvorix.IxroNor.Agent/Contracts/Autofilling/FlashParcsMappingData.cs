namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of the FlashParcs revenue-control actions.</summary>
public class FlashParcsMappingData
{
    public FlashParcsMappingShowTicketInfoResult? ShowTicketInfoResult { get; set; }

    public FlashParcsMappingSetLostTicketCmdParams? SetLostTicketCmd { get; set; }

    public FlashParcsMappingValidateCmdParams? Validation { get; set; }

    public FlashParcsMappingPassBackCmdParams? PassBack { get; set; }
}

public class FlashParcsMappingShowTicketInfoResult
{
    public string? TicketId { get; set; }

    public string? TicketNumber { get; set; }

    public DateTime? Arrived { get; set; }

    public DateTime? Departed { get; set; }

    public string? CustomerName { get; set; }

    public string? PhoneNumber { get; set; }
}

public class FlashParcsMappingSetLostTicketCmdParams
{
    public string? Price { get; set; }

    public DateTime? EntryDateTime { get; set; }
}

public class FlashParcsMappingValidateCmdParams
{
    public string? Ticket { get; set; }

    public string? Price { get; set; }
}

public class FlashParcsMappingPassBackCmdParams
{
    public string? AccountNumber { get; set; }

    public string? TagNumber { get; set; }

    public string? MobileNumber { get; set; }

    public string? ContactName { get; set; }

    public string? UnitNumber { get; set; }

    public string? EmailAddress { get; set; }
}
