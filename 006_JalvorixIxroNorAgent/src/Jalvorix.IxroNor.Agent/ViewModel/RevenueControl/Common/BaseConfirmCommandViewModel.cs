/*
 * Base for actions that only need a confirmation prompt. Subclasses supply the prompt text, and
 * the command parameters are always null because there is no input to send.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    internal abstract class BaseConfirmCommandViewModel : BaseActionViewModel
    {
        public BaseConfirmCommandViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, IWpfNotificationsService wpfNotifications, Microsoft.Extensions.Logging.ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
        }

        public abstract string ConfirmMessage { get; }

        public override IRevenueControlCommandParams? GetRevenueControlCommandParams() => null;
    }
}
