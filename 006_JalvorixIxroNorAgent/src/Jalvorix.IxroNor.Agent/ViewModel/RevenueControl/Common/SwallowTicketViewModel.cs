/*
 * Confirm-style action that sends SwallowTicketRequest and then reports the SwallowTicket action
 * with no extra data; the only texts it supplies are its display name and confirm prompt.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    internal class SwallowTicketViewModel : BaseConfirmCommandViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;

        public SwallowTicketViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications, ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
        }

        public override string CommandDisplayName => "Swallow Ticket";

        public override ICommand ApplyCommand
        {
            get
            {
                return ApplyCommandWithLoading(async () =>
                {
                    await ExecuteCommand<SwallowTicketRequest>();
                    // Skipped if the awaited command throws. Otherwise the event holds only the
                    // call fields, Provider and rc_swallow_ticket.
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.SwallowTicket);
                }, CommandDisplayName);
            }
        }

        /// <summary>
        /// Prompt text this class gives to its confirm base class.
        /// </summary>
        public override string ConfirmMessage => "Press Confirm to Swallow Ticket";
    }
}
