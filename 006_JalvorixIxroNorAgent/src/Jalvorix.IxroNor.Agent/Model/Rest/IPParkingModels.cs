namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class IPParkingExecuteActionResponse : Response
{
    public string? ResponseContent { get; set; }
}

public class IPParkingGetActionsResponse : Response
{
    public List<IPParkingSpecificAction> Actions { get; set; } = new List<IPParkingSpecificAction>();
}

public class IPParkingParkerInfo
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

    public IPParkingCard? Card { get; set; }

    public IPParkingLicensePlate? LicensePlate { get; set; }
}

public class IPParkingCard
{
    public string? ExternalNumber { get; set; }

    public string? InternalNumber { get; set; }

    public string? Publisher { get; set; }

    public string? RegistrationCode { get; set; }

    public DateTime? StartValidity { get; set; }

    public DateTime? EndValidity { get; set; }

    public int Medium { get; set; }

    public int Status { get; set; }

    public bool IsInternalNumberEncrypted { get; set; }
}

public class IPParkingLicensePlate
{
    public string? Country { get; set; }

    public string? Number { get; set; }

    public int? Status { get; set; }

    public DateTime? StartValidity { get; set; }

    public DateTime? EndValidity { get; set; }
}

public class TerminalMovementsDto
{
    public List<TerminalMovementDto> MovementsAndPayments { get; set; } = new List<TerminalMovementDto>();
}

public class TerminalMovementDto
{
    public string? HostAddress { get; set; }

    public string? Event { get; set; }

    public DateTime? Timestamp { get; set; }
}
