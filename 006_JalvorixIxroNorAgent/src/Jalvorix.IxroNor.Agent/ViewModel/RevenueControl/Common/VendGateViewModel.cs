/*
 * Opens the gate through VendGateAsync, which sends OpenGateRequest with no command parameters,
 * logs the boolean result and reports the VendGate action. The method is virtual and the tracker
 * field is protected, so a vendor subclass can replace this flow and still report analytics.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    public class VendGateViewModel : BaseActionViewModel
    {
        protected readonly RevenueAnalyticsTracker _analyticsTracker;
        
        public VendGateViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
        }

        public override string CommandDisplayName => "Vend Gate";

        public override ICommand ApplyCommand { get; }

        /// <summary>
        /// The open-gate request carries no parameters, so null is returned here.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams() => null;

        public virtual async Task<bool> VendGateAsync()
        {
            var result = await ExecuteCommand<OpenGateRequest>();
            // Logged before tracking, and the event is sent for a false result as well.
            _logger.LogInformation($"Vend gate result: {result}");

            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.VendGate);
            return result;
        }
    }
}
