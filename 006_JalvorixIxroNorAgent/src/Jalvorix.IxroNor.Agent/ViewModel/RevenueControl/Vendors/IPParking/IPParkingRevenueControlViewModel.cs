/*
 * Drives the IPParking vendor's revenue-control menu. Each command clears the shared action panel,
 * puts one IPParking form with its own view model there, hides the menu, shows the form and
 * records the form opening for analytics. Every form gets a back action that reverses the two
 * visibility flags. The vendor-specific actions list is requested once, in the constructor, and
 * the pending task is handed to each Execute Action form, so every form awaits the same result
 * instead of fetching again. Gate vending goes to a freshly built IPParkingVendGateViewModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking
{
	public class IPParkingRevenueControlViewModel : BaseRevenueControlViewModel
	{
		private readonly Lane _lane;
		private readonly IAutofillingDataPublisher _autofillingDataPublisher;		
		private readonly IIPParkingCommandService _ipParkingCommandService;
		private readonly IAuthenticationService _authenticationService;
		private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;

		/// <summary>
		/// Started by the constructor and never replaced, so the actions request runs once per
		/// instance; it completes with null when loading fails.
		/// </summary>
		private Task<List<IPParkingSpecificAction>?> _actionsLoadTask { get; set; }

		public IPParkingRevenueControlViewModel(
			IRevenueControlClient revenueControlClient,
			RevenueControlSettings revenueControlSettings,
			IRatesProcessor ratesProcessor,
			RevenueAnalyticsTracker analyticsTracker,
			IWpfNotificationsService wpfNotifications,
			Lot lot,
			Lane lane,
			ILogger logger,
			IAutofillingDataPublisher autofillingDataPublisher,
			IIPParkingCommandService ipParkingCommandService,
			IAuthenticationService authenticationService,
			ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider
		)
			: base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
		{

			_lane = lane;
			_autofillingDataPublisher = autofillingDataPublisher;
			_ipParkingCommandService = ipParkingCommandService;
			_authenticationService = authenticationService;
			_callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
			// Loading starts here, before any form is opened, so the list may already be ready
			// when Execute Action is chosen.
			_actionsLoadTask = LoadActions();
		}

        /// <summary>
        /// A new BitmapImage is built from the packed icon resource on every read.
        /// </summary>
        public override BitmapImage VendorIcon => new(new System.Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/IPParkingIcon.png"));

		public override ICommand ShowTicketInfoCommand => new ErrorHandlingDelegateCommand(() =>
		{
			// Clearing first keeps exactly one form in the panel; without it, forms opened one
			// after another would pile up.
			UserControl.ActionControlPanel.Children.Clear();

            IPParkingShowTicketInfoUserControl control = new();
			control.DataContext = new IPParkingShowTicketInfoViewModel(
				_revenueControlClient,
				_revenueControlSettings,
				_analyticsTracker,
				_wpfNotifications,
				_lane,
				this.Logger,
				this._autofillingDataPublisher,
				this._callCenterTimeOffsetProvider,
				_lot
			) {
				BackCommandAction = () =>
				{
					// Back reverses the flags set below: the form hides and the menu returns,
					// while the control stays in the panel until the next command clears it.
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}				
			};
			UserControl.ActionControlPanel.Children.Add(control);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ShowTicket, null);
		}, "Show ticket info.");

		public override async Task<bool> VendGateAsync()
		{
			IPParkingVendGateViewModel vendGateViewModel = new(
				_revenueControlClient,
				_revenueControlSettings,
				_analyticsTracker,
				_wpfNotifications,
				Logger,
				_lane,
				_ipParkingCommandService,
				_authenticationService
			);

			// The result is whatever the vend gate view model's own VendGateAsync reports; no
			// state of this view model changes.
			return await vendGateViewModel.VendGateAsync();
		}

		public override ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
		{
			UserControl.ActionControlPanel.Children.Clear();

			IPParkingActionUserControl control = new();
            // This form receives the shared load task rather than a finished list, and unlike the
            // other forms it also gets this view's UserControl.
            control.DataContext = new IPParkingActionViewModel(
                _revenueControlClient,
                _revenueControlSettings,
                _analyticsTracker,
                _wpfNotifications,
                _actionsLoadTask,
                _lane,
                Logger,
                _autofillingDataPublisher,
                _ipParkingCommandService,
                _authenticationService
            ) {
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				},
				UserControl = UserControl
			};
			UserControl.ActionControlPanel.Children.Add(control);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction, null);

		}, "IPParking Execute Action");

		public override ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(() =>
		{
			UserControl.ActionControlPanel.Children.Clear();

            IPParkingSetLostTicketUserControl control = new();
			// The lost-ticket form gets the lot and the time-offset provider so it can shift the
			// chosen start time using the lot's time zone.
			control.DataContext = new IPParkingSetLostTicketViewModel(_revenueControlClient, _revenueControlSettings, _wpfNotifications, Logger, _lot, _lane, _callCenterTimeOffsetProvider, _authenticationService)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(control);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket, null);

		}, "Set Lost Ticket");

		private async Task<List<IPParkingSpecificAction>?> LoadActions()
        {
            RestSharp.RestResponse<IPParkingGetActionsResponse> response = await _revenueControlClient.GetIPParkingActionsAsync();
            // A null or unsuccessful response is logged with its raw content and yields null
            // rather than throwing, so forms awaiting the task must handle a missing list.
            if (response == null || !response.IsSuccessful)
            {
                Logger.LogWarning($"Loading actions failed. Response: {response?.Content}");
                return null;
            }
            // A successful response with no body or no actions list also yields null.
            return response.Data?.Actions;
		}
	}
}
