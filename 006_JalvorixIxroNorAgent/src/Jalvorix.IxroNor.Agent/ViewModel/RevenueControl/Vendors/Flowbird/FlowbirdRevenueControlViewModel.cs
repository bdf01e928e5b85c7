/*
 * Builds the Flowbird revenue control menu, offering Set Price and Set Lost Ticket forms that are
 * swapped into the shared ActionControlPanel. Both commands can execute only when the lane has a
 * FacilityLaneCode, which is handed to the form view models as their terminal identifier. They
 * also need a live call at execute time, and read the lot's Flowbird client settings from JSON on
 * every execution through GetSettings. Those settings and the call service are passed down so the
 * forms can send DTMF codes after a successful command.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.RevControl.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.Flowbird;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Flowbird;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Flowbird
{
	public class FlowbirdRevenueControlViewModel : BaseRevenueControlViewModel
	{
		/// <summary>
		/// Its CurrentCall is checked before a form opens, and the service is passed to the forms
		/// for sending DTMF.
		/// </summary>
		private readonly ICallService _callService;
		/// <summary>
		/// Supplies FacilityLaneCode, which gates both commands and becomes the terminal
		/// identifier.
		/// </summary>
		private readonly Lane _lane;

		public FlowbirdRevenueControlViewModel(
			IRevenueControlClient revenueControlClient,
			RevenueControlSettings revenueControlSettings,
			ICallService callService,
			IRatesProcessor ratesProcessor,
			RevenueAnalyticsTracker analyticsTracker,
			IWpfNotificationsService wpfNotifications,
			Lot lot,
			Lane lane,
			ILogger logger)
			: base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
		{
			_callService = callService;
			_lane = lane;
		}

		public override BitmapImage VendorIcon => new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/FlowbirdIcon.png"));

		public override ICommand SetPriceCommand => new ErrorHandlingDelegateCommand(() =>
		{
			// This check runs at execute time, not in can-execute, so the button stays enabled
			// without a call; clicking it shows a warning and leaves the panel untouched.
			if (_callService.CurrentCall == null)
			{
				_wpfNotifications.Warning("Live call is required to execute this revenue control action.");
				return;
			}

			// Clear happens before GetSettings runs on the next line, so if the settings cannot be
			// read the panel is left empty and the menu flags are not switched.
			UserControl.ActionControlPanel.Children.Clear();
			FlowbirdSetPriceUserControl setPriceUserControl = new FlowbirdSetPriceUserControl();
			setPriceUserControl.DataContext = new FlowbirdSetPriceViewModel(_lane.FacilityLaneCode, _revenueControlClient, _revenueControlSettings, GetSettings(), _callService, _analyticsTracker, _wpfNotifications, Logger)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(setPriceUserControl);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.SetPrice);
		}, () =>
		{
			// Disables the command for lanes with a null or empty FacilityLaneCode, since the
			// forms need it as their terminal identifier.
			return !string.IsNullOrEmpty(_lane.FacilityLaneCode);
		}, "Flowbird Set Price");

		public override ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(() =>
		{
			if (_callService.CurrentCall == null)
			{
				_wpfNotifications.Warning("Live call is required to execute this revenue control action.");
				return;
			}

			UserControl.ActionControlPanel.Children.Clear();
			FlowbirdSetLostTicketUserControl setPriceUserControl = new FlowbirdSetLostTicketUserControl();
			setPriceUserControl.DataContext = new FlowbirdSetLostTicketViewModel(_lane.FacilityLaneCode, _revenueControlClient, _revenueControlSettings, GetSettings(), _callService, _analyticsTracker, _wpfNotifications, Logger)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(setPriceUserControl);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket);
		}, () =>
		{
			return !string.IsNullOrEmpty(_lane.FacilityLaneCode);
		}, "Flowbird Set Lost Ticket");

		private FlowbirdClientSettings GetSettings()
		{
			// The JSON is parsed on every call, so settings changes on the lot are picked up the
			// next time a form opens; malformed JSON makes JsonConvert throw here.
			FlowbirdClientSettings flowbirdClientSettings = JsonConvert.DeserializeObject<FlowbirdClientSettings>(_lot.RevenueClientSettings);
			// Deserializing the JSON literal null gives a null object, which is logged with the
			// raw text and turned into an exception.
			if (flowbirdClientSettings == null)
			{
				Logger.LogError("Empty RevenueClientSettings. {lotRevenueClientSettings}", _lot.RevenueClientSettings);
				throw new Exception("Flowbird client settings cannot be empty. ");
			}

			return flowbirdClientSettings;
		}
	}
}
