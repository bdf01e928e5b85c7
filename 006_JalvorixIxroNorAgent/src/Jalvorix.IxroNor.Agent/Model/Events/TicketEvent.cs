/*
 * Two Prism events, create and save, that both carry a Ticket.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class CreateTicketEvent : PubSubEvent<Ticket>
{

}
public class SaveTicketEvent : PubSubEvent<Ticket>
{

}
