/*
 * Drives the FlashParcs revenue control menu: each action command swaps one FlashParcs-specific
 * form into the shared ActionControlPanel and switches the view from menu to form. Every form
 * command follows the same order: clear the panel, build the user control and give it a new view
 * model as DataContext, add it, hide the menu, show the form, then record a form-open event. Each
 * form view model receives a BackCommandAction that reverses the two flags to return to the menu.
 * The commands are expression-bodied properties, so each read creates a new command object. Gate
 * vending is handed to a new FlashParcsVendGateViewModel on each call.
 */
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs.Actions;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs
{
	public class FlashParcsRevenueControlViewModel : BaseRevenueControlViewModel
	{
		/// <summary>
		/// Kept only to pass into the child form view models; this class does not use it itself.
		/// </summary>
		private readonly IAutofillingDataPublisher _autofillingDataPublisher;
		/// <summary>
		/// Passed through to the ticket and lost-ticket forms only; the monthly and action forms do
		/// not take it.
		/// </summary>
		private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;

		/// <summary>
		/// Expression-bodied, so a new BitmapImage is created from the pack URI every time the icon
		/// is read.
		/// </summary>
		public override BitmapImage VendorIcon => new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/FlashParcsIcon.png"));

		public FlashParcsRevenueControlViewModel(
			IRevenueControlClient revenueControlClient,
			RevenueControlSettings revenueControlSettings,
			IRatesProcessor ratesProcessor,
			RevenueAnalyticsTracker analyticsTracker,
			IWpfNotificationsService wpfNotifications,
			ILogger logger,
			IAutofillingDataPublisher autofillingDataPublisher,
			Lot lot,
			ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider)
			: base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
		{
			_autofillingDataPublisher = autofillingDataPublisher;
			_callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
		}

		public override async Task<bool> VendGateAsync()
		{
			// A new vend-gate view model is built for each call and its result is returned
			// unchanged.
			return await new FlashParcsVendGateViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger).VendGateAsync();
		}

		public override ICommand ShowTicketInfoCommand => new ErrorHandlingDelegateCommand(() =>
		{
			// Clearing first keeps the panel holding a single form; without it each click would
			// stack another control beneath the previous one.
			UserControl.ActionControlPanel.Children.Clear();
			var userControl = new FlashParcsShowTicketInfoUserControl();
			userControl.DataContext = new FlashParcsShowTicketInfoViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher, _callCenterTimeOffsetProvider, _lot)
			{
				BackCommandAction = () =>
				{
					// Closing the form before reopening the menu mirrors the order used when the
					// form was opened.
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(userControl);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ShowTicket);
		}, "Show Ticket Info");

		public override ICommand ValidateTicketCommand => new ErrorHandlingDelegateCommand(() =>
		{
			UserControl.ActionControlPanel.Children.Clear();
			var validateTicketUc = new FlashParcsValidateTicketUserControl();
			validateTicketUc.DataContext = new FlashParcsValidateTicketViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher, _callCenterTimeOffsetProvider, _lot)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(validateTicketUc);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ValidateTicket);
		}, "Validate Ticket");

		public override ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(() =>
		{
			UserControl.ActionControlPanel.Children.Clear();
			var setLostTicketUc = new FlashParcsSetLostTicketUserControl();
			// This form also needs the rates processor, and its constructor takes the lot and
			// time-offset provider in a different order from the other forms.
			setLostTicketUc.DataContext = new FlashParcsSetLostTicketViewModel(_revenueControlClient, _revenueControlSettings, _ratesProcessor, _analyticsTracker, _wpfNotifications, Logger, _lot, _callCenterTimeOffsetProvider, _autofillingDataPublisher)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(setLostTicketUc);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket);
		}, "Set Lost Ticket");

		public override ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
		{
			UserControl.ActionControlPanel.Children.Clear();
			var executeActionUC = new FlashParcsActionUserControl();
			executeActionUC.DataContext = new FlashParcsActionViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(executeActionUC);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
		}, "Execute Action");

		public override bool IsExecuteActionEnabled
		{
			get
			{
				// The base rule wins: if it disables execute-action, the open panel is not
				// inspected.
				if (!base.IsExecuteActionEnabled)
				{
					return false;
				}

				// Finds an execute-action form only if one is currently in the panel; when
				// UserControl is null or another form is shown, this yields null.
				var currentActionPanel = UserControl?.ActionControlPanel.Children.OfType<FlashParcsActionUserControl>().FirstOrDefault();
				var vm = currentActionPanel?.DataContext as FlashParcsActionViewModel;
				// A null vm makes vm?.Actions.Count a null int?, and null > 0 is false, so no form
				// or an empty list both give false; one action gives 1 > 0, true.
				return vm?.Actions.Count > 0;
			}
		}

		public override ICommand MonthlyPassCommand => new ErrorHandlingDelegateCommand(() =>
		{
			UserControl.ActionControlPanel.Children.Clear();
			var monthliesUC = new FlashParcsMonthliesListActionUserControl();
			monthliesUC.DataContext = new FlashParcsMonthliesListActionViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
			{
				BackCommandAction = () =>
				{
					IsRCActionFormOpened = false;
					IsRCMenuOpened = true;
				}
			};
			UserControl.ActionControlPanel.Children.Add(monthliesUC);
			IsRCMenuOpened = false;
			IsRCActionFormOpened = true;
			// Unlike the other forms, monthly pass also passes an explicit analytics event type
			// along with the form.
			_analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.MonthlyOpen, AnalyticsEventType.RevenueControlMonthlyOpen);
		}, "Monthly Pass");
	}
}
