/*
 * Ticket status entity with one status text.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class TicketStatus : EntityBase
{
    public string Status { get; set; }
}
