/*
 * Backs the Flowbird lost-ticket form: the user enters a price, the revenue control side is sent a
 * SetLostTicketRequest, and on success the Flowbird code from the client settings is played as
 * DTMF tones on the current call. Validation stays off until Price is first set, so an untouched
 * form shows no error. GetRevenueControlCommandParams turns the price into an integer count of
 * hundredths for the lane's terminal.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.RevControl.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Flowbird
{
	internal class FlowbirdSetLostTicketViewModel : BaseActionViewModel
	{
		private readonly string _terminalGuid;
		private readonly FlowbirdClientSettings _flowbirdClientSettings;
		private readonly ICallService _callService;
		private readonly RevenueAnalyticsTracker _analyticsTracker;
		private double _price;

		/// <summary>
		/// The setter turns validation on and raises HasErrors so bound views re-query errors after
		/// the first edit.
		/// </summary>
		public double Price
		{
			get
			{
				return _price;
			}
			set
			{
				_price = value;
				IsValidationEnabled = true;
				OnPropertyChanged("Price");
				OnPropertyChanged("HasErrors");
			}
		}

		/// <summary>
		/// Returns an empty string for no error; only Price is checked, and only once validation is
		/// enabled.
		/// </summary>
		public override string? this[string columnName]
		{
			get
			{
				if (!IsValidationEnabled)
				{
					return string.Empty;
				}

				string? result = string.Empty;
				if (columnName == "Price")
				{
					// Zero and negative prices are rejected, so the initial 0 shows an error as
					// soon as validation turns on.
					if (Price <= 0)
					{
						result = "Price must be greater than 0.";
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Collects the single Price message; it is empty when Price is valid or validation is
		/// still off.
		/// </summary>
		public override string[] ValidateProps
		{
			get
			{
				return new string?[1]
				{
					this["Price"]
				};
			}
		}

		public FlowbirdSetLostTicketViewModel(string terminalGuid, IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, FlowbirdClientSettings flowbirdClientSettings, ICallService callService, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger)
			: base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
		{
			_terminalGuid = terminalGuid;
			_flowbirdClientSettings = flowbirdClientSettings;
			_callService = callService;
			_analyticsTracker = analyticsTracker;
			// Starting disabled keeps a freshly opened form, whose Price is 0, from showing an
			// error immediately.
			IsValidationEnabled = false;
		}

		public override string? CommandDisplayName => "Set Lost Ticket";

		/// <summary>
		/// The can-execute delegate always returns true; ObservesProperty makes the command
		/// re-raise CanExecuteChanged whenever Price changes.
		/// </summary>
		public override ICommand ApplyCommand => (ApplyCommandWithLoading(async () =>
		{
			try
			{
				// A false result is turned into an exception so it reaches the same catch as other
				// failures, and no DTMF is sent.
				if (!await ExecuteCommand<SetLostTicketRequest>())
				{
					throw new Exception("Сommand execution failed in the revenue control side.");
				}
				
				string lostTicketCode = _flowbirdClientSettings.SetPriceCode;
				// Tones are sent only after the revenue control side has accepted the command.
				await _callService.SendDtmfAsync(lostTicketCode);

				_wpfNotifications.Success($"{CommandDisplayName} command executed successfully.");
				// Success is notified and tracked, with the entered price, only when both steps
				// finished without throwing.
				_analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.LostTicket, Price);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Set Lost Ticket failed.");
				_wpfNotifications.Error($"Set Lost Ticket failed: {ex.Message}");
			}
		}, () =>
		{
			return true;
		}, CommandDisplayName) as ErrorHandlingDelegateCommand).ObservesProperty(() => Price);

		public override IRevenueControlCommandParams GetRevenueControlCommandParams()
		{
			// Scales by 100 and rounds half to even: 4.99 gives 499, while 0.125 gives 12.5, which
			// rounds to 12.
			int price = (int)Math.Round(_price * 100);

			return new FlowbirdSetLostTicketCommandParams(_terminalGuid)
			{
				Price = price
			};
		}
	}
}
