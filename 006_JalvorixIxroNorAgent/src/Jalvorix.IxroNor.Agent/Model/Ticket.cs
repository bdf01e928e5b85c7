/*
 * Ticket entity that links a status, an incident and a location by id.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class Ticket : EntityBase
{
    /// <summary>
    /// Title and Description are non-nullable with no initializer, so they are null until set.
    /// </summary>
    public string Title { get; set; }
    public string Description { get; set; }
    public long StatusId { get; set; }
    public long IncidentId { get; set; }
    public long LocationId { get; set; }
}
