namespace Jalvorix.IxroNor.Agent.Model
{
    public class ParkingBaseAccessGroup
    {
    }
}
