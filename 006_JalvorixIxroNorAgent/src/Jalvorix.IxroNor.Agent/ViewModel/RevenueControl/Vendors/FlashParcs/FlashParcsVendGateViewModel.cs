/*
 * Adapts the vend-gate form to FlashParcs. All of its behavior comes from VendGateViewModel except
 * the command parameters, which here are a FlashParcsOpenGateCommandParams with a fixed reason
 * text.
 */
using Microsoft.Extensions.Logging;
using System.Linq;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs
{
    public class FlashParcsVendGateViewModel : VendGateViewModel
    {
        public FlashParcsVendGateViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications, ILogger logger) :
            base(revenueControlClient, revenueControlSettings, analyticsTracker, wpfNotifications, logger)
        {
        }

        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            // The reason never changes, so no operator input reaches this request.
            return new FlashParcsOpenGateCommandParams
            {
                Reason = "Vend gate from IxroNor"
            };
        }
    }
}
