/*
 * Vend-gate view model for ParkingBase lots. All gate behavior comes from VendGateViewModel, and
 * this class only supplies the vendor's command parameters.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase
{
    public class ParkingBaseVendGateViewModel : VendGateViewModel
    {
        public ParkingBaseVendGateViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger) 
            : base(revenueControlClient, revenueControlSettings, analyticsTracker, wpfNotifications, logger) { }

        /// <summary>
        /// A new, empty parameter object is returned on every call.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams() {
            return new ParkingBaseVendCommandParams();
        }
    }
}
