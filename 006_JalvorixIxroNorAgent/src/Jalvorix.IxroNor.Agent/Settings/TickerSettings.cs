namespace Jalvorix.IxroNor.Agent.Settings;

public class TickerSettings
{
    public double Speed { get; set; }

    public int Interval { get; set; }

    public int HideInterval { get; set; }
}
