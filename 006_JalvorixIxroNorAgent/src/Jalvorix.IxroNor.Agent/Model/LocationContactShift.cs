/*
 * LocationContactShift links a lot contact to a contact shift and also carries the contact and lot
 * keys.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class LocationContactShift : EntityBase
{
    public long fkLotContact { get; set; }
    public long fkContactShift { get; set; }
    public long fkContact { get; set; }
    public long fkLot { get; set; }
}
