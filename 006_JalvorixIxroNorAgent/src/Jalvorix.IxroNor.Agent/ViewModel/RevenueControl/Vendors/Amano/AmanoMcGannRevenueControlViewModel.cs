/*
 * Supplies the Amano McGann variant of the revenue control view model. It passes every dependency
 * unchanged to BaseRevenueControlViewModel and adds nothing except the vendor icon, so any other
 * behaviour comes from the base class.
 */
using System;
using System.Windows;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.RevControl.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Microsoft.Extensions.Logging;
using System.Windows.Media.Imaging;


namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Amano
{
    public class AmanoMcGannRevenueControlViewModel : BaseRevenueControlViewModel
    {
        public AmanoMcGannRevenueControlViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings, IRatesProcessor ratesProcessor,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications, Lot lot,
            ILogger logger
        )
            : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
        {
        }

        /// <summary>
        /// Each read of this property builds a new BitmapImage from a pack URI that points at an
        /// icon resource inside the agent assembly, so repeated reads allocate separate images.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapImage VendorIcon =>
            new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/AmanoMcGannIcon.png"));
    }
}
