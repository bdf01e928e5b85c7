/*
 * LocationContact ties a contact to a lot through fkLot and fkContact. It carries name, email,
 * notify, daily-log and agent-page flags, an order, phones and shifts. Shifts starts as an empty
 * list, while ContactPhones and ContactShifts stay null unless assigned.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public class LocationContact : EntityBase
{
    public string Name { get; set; }
    public string Shift { get; set; }
    public string Email { get; set; }
    public long Id { get; set; }
    public long fkLot { get; set; }
    public long fkContact { get; set; }
    public bool IsNotify { get; set; }
    public bool IsDailyLog { get; set; } 
    public bool IsAgentPage { get; set; }
    public string Meta { get; set; }
    public int? ContactOrder { get; set; }
    public List<ContactPhoneNumber> ContactPhones { get; set; }
    public List<ContactShift> ContactShifts { get; set; }
    public List<LocationContactShift> Shifts { get; set; } = new();
}
