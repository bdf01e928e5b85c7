/*
 * Collects a start time for a lost ticket and turns it into IPParking create-lost-ticket
 * parameters. The lane's facility code is used as both host and terminal address, and the
 * signed-in user's display name is used as the user name. Apply runs the base ExecuteCommand
 * inside the loading wrapper, and GetRevenueControlCommandParams supplies the payload.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking
{
	internal class IPParkingSetLostTicketViewModel : BaseActionViewModel
	{
		#region Fields
		private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
		private readonly Lot _lot;
		private readonly Lane _lane;
		private readonly IAuthenticationService _authenticationService;
		/// <summary>
		/// Defaults to the moment the view model is created, so the form opens with the current
		/// local time.
		/// </summary>
		private DateTime _startDateTime = DateTime.Now;
		#endregion

		public IPParkingSetLostTicketViewModel(
			IRevenueControlClient revenueControlClient,
			RevenueControlSettings revenueControlSettings,
			IWpfNotificationsService wpfNotifications,
			ILogger logger,
			Lot lot,
			Lane lane,
			ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
			IAuthenticationService authenticationService
		) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
		{
			_callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
			_lot = lot;
			_lane = lane;
			_authenticationService = authenticationService;
			// Turns on the base class's validation for this form.
			IsValidationEnabled = true;
		}

		#region Properties		
		public override string CommandDisplayName => "Set Lost Ticket";

		public override ICommand ApplyCommand => ApplyCommandWithLoading(async () => await ExecuteCommand<SetLostTicketRequest>(null, true, true), CommandDisplayName);

		[System.ComponentModel.DataAnnotations.Required]
		public DateTime StartDateTime
		{
			get => _startDateTime;
			set
			{
				_startDateTime = value;
				OnPropertyChanged(nameof(StartDateTime));
			}
		}
		#endregion

		#region Methods
		public override IRevenueControlCommandParams GetRevenueControlCommandParams()
		{
			// Example: the local offset is +2 and the provider returns -5 for 10:00.
			// ToUniversalTime gives 08:00, and adding 2 - (-5) = 7 hours gives 15:00. The entered
			// clock time is therefore shifted by minus the provider's offset, and the local offset
			// only cancels the UTC conversion, using the offset valid on that date.
			double localTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(StartDateTime).TotalHours;
			int timeSelected = _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, StartDateTime);
			return new IPParkingCreateLostTicketParams
			{
				StartDateTime = StartDateTime.ToUniversalTime().AddHours(localTimeOffSet - timeSelected),
				HostAddress = _lane.FacilityLaneCode,
				UserName = _authenticationService.AuthInfo?.DisplayName,
				TerminalAddress = _lane.FacilityLaneCode,
			};
		}
		#endregion
	}
}
