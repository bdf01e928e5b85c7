namespace Jalvorix.IxroNor.Agent.Model.Dataparks;

public class DataparkValue
{
    public long Id { get; set; }

    public string? Name { get; set; }
}
