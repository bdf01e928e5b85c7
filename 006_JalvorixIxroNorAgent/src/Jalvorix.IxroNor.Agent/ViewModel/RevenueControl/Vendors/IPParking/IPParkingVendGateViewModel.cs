/*
 * Supplies the open-gate parameters for an IPParking gate vend and leaves the rest of the vend to
 * the base VendGateViewModel. Before building them, it fetches the parker currently at the lane so
 * the request can carry that parker's identification.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking
{
	public class IPParkingVendGateViewModel : VendGateViewModel
	{
		private readonly Lane _lane;
		private readonly IIPParkingCommandService _iPParkingCommandService;
		private readonly IAuthenticationService _authenticationService;

		public IPParkingVendGateViewModel(
			IRevenueControlClient revenueControlClient,
			RevenueControlSettings revenueControlSettings,
			RevenueAnalyticsTracker analyticsTracker,
			IWpfNotificationsService wpfNotifications,
			ILogger logger,
			Lane lane , IIPParkingCommandService iPParkingCommandService, IAuthenticationService authenticationService			
		) : base(revenueControlClient, revenueControlSettings, analyticsTracker, wpfNotifications, logger)
		{			
			_lane = lane;
			_iPParkingCommandService = iPParkingCommandService;
			_authenticationService = authenticationService;
		}
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
			// Blocks the calling thread until the parker lookup finishes, because this override is
			// synchronous.
			IPParkingParkerInfo? parkerInfo = AsyncHelper.RunSync(async () => await _iPParkingCommandService.LoadParkerInfoAsync(_revenueControlSettings, _lane));
			IPParkingOpenGateCommandParams parameters = new IPParkingOpenGateCommandParams
			{
				TerminalAddress = _lane.FacilityLaneCode,
                UserName = _authenticationService.AuthInfo?.DisplayName ?? _authenticationService.AuthInfo?.UserName ?? "Undefined",
                Identification = parkerInfo?.Identification ?? 0,
                Reason = IPParkingOpenGateReasonType.Other,
				ReasonInfo = "Vend gate from IxroNor"
			};
            return parameters;
        }       
    }
}
