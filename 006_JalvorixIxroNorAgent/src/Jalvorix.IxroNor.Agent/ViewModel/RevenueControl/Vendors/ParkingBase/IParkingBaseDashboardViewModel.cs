/*
 * Exposes one read-only flag that tells the dashboard whether to show ticket actions.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;
public interface IParkingBaseDashboardViewModel
{
    public bool ShowTicketActions{ get; }
}
