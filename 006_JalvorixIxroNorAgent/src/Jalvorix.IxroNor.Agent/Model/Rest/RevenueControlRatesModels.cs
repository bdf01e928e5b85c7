namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class RevenueRate
{
    public string? Id { get; set; }

    public string? Name { get; set; }
}

public class RevenueRatesResponse : Response
{
    public IEnumerable<RevenueRate> Rates { get; set; } = new List<RevenueRate>();
}

public class ValidationDiscount
{
    public string? ValidationId { get; set; }

    public string? ValidationName { get; set; }
}

public class RevenueValidationDiscountsResponse : Response
{
    public List<ValidationDiscount> ValidationDiscounts { get; set; } = new List<ValidationDiscount>();
}

public class ExecuteActionRequest : BaseRevenueControlCommandRequest
{
    public override string CommandRoute { get => "/RevenueControl/ExecuteAction"; }
}

public class ValidateTicketRequest : BaseRevenueControlCommandRequest
{
    public override string CommandRoute { get => "/RevenueControl/ValidateTicket"; }
}

public class RevenueExecuteActionResponse : Response
{
    public string? DataJson { get; set; }
}
