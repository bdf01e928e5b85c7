/*
 * Vend-gate action for this vendor. It inherits all behaviour from VendGateViewModel and only
 * supplies open-gate parameters addressed to the lane's facility lane code.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne
{
    public class AmanoOneVendGateViewModel : VendGateViewModel
    {
        private readonly Lane _lane;

        public AmanoOneVendGateViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            ILogger logger,
            Lane lane)
            : base(revenueControlClient, revenueControlSettings, analyticsTracker, wpfNotifications, logger)
        {
            _lane = lane;
        }

        /// <summary>
        /// Takes only the device id and no other input.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            return new AmanoOneOpenGateCommandParams
            {
                DeviceID = _lane.FacilityLaneCode
            };
        }
    }
}
