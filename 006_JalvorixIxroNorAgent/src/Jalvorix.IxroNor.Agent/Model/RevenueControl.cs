/*
 * Describes a revenue control manufacturer by name, an integration flag, and one flag per
 * supported operation: gate control, pricing, ticket handling, actions, rates and monthly passes.
 */
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Model;

public class RevenueControl : EntityBase
{
	public string Name { get; set; }
	public bool IsIntegrated { get; set; }
	public bool CanOpenGate { get; set; }
	public bool CanCloseGate { get; set; }
	public bool CanSetPrice { get; set; }
	public bool CanEjectTicket { get; set; }
	public bool CanSwallowTicket { get; set; }
	public bool CanShowTicketInfo { get; set; }
	public bool CanSetLostTicket { get; set; }
	public bool CanValidateTicket { get; set; }
	public bool CanExecuteAction { get; set; }
	public bool CanGetRates { get; set; }
	public bool CanMonthlyPass { get; set; }
}
