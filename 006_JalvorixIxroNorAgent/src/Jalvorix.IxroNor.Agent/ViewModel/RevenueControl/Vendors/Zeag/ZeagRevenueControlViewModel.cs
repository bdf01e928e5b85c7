/*
 * Drives the Zeag revenue-control screen, which overrides only the vendor icon and set price. Set
 * price uses the same panel swap as the other vendor screens. It clears the panel, adds a
 * ZeagSetPriceUserControl with a new view model, hides the menu, shows the form, and records a
 * form-open event. The back action reverses the visibility flags.
 */
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Zeag
{
    public class ZeagRevenueControlViewModel : BaseRevenueControlViewModel
    {
        public ZeagRevenueControlViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, IRatesProcessor ratesProcessor, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, Lot lot, ILogger logger) : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
        {
        }

        /// <summary>
        /// Each read builds a new BitmapImage from the embedded Zeag icon's pack URI.
        /// </summary>
        public override BitmapImage VendorIcon => new(new System.Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/ZeagIcon.png"));

        public override ICommand SetPriceCommand => new ErrorHandlingDelegateCommand(() =>
        {
            UserControl.ActionControlPanel.Children.Clear();
            var control = new ZeagSetPriceUserControl();
            // Unlike the Tiba forms, this view model gets no autofilling publisher.
            control.DataContext = new ZeagSetPriceViewModel(_revenueControlClient, _revenueControlSettings, _ratesProcessor, _analyticsTracker, _wpfNotifications, Logger)
            {
                BackCommandAction = () =>
                {
                    // Back returns from the form to the menu by reversing the two flags set below.
                    IsRCActionFormOpened = false;
                    IsRCMenuOpened = true;
                }
            };
            UserControl.ActionControlPanel.Children.Add(control);

            IsRCMenuOpened = false;
            IsRCActionFormOpened = true;
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.SetPrice);
        }, "Zeag Set Price");
    }
}
