/*
 * Drives the Tiba revenue-control screen. Each menu command follows the same steps: it clears
 * UserControl.ActionControlPanel, adds a new form control whose DataContext is a new vendor view
 * model, hides the menu, shows the form, and records a form-open analytics event. Every form view
 * model gets the shared dependencies from the base class plus the autofilling publisher. Its
 * BackCommandAction reverses the two visibility flags to return to the menu. UserControl is
 * dereferenced without a null check inside the commands, so it must be assigned before any of them
 * runs.
 */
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
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba.Actions;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba
{
    public class TibaRevenueControlViewModel : BaseRevenueControlViewModel
    {
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;

        public TibaRevenueControlViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, IRatesProcessor ratesProcessor, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, Lot lot, ILogger logger, IAutofillingDataPublisher autofillingDataPublisher) : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
        {
            _autofillingDataPublisher = autofillingDataPublisher;
        }
        /// <summary>
        /// Each read builds a new BitmapImage from the pack URI of the embedded icon resource.
        /// </summary>
        public override BitmapImage VendorIcon => new(new System.Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/TibaIcon.png"));

        /// <summary>
        /// The property is expression-bodied, so every read creates a new command instance rather
        /// than returning a cached one.
        /// </summary>
        public override ICommand SetPriceCommand => new ErrorHandlingDelegateCommand(() =>
        {
            // Clearing before adding keeps at most one form in the panel. IsExecuteActionEnabled
            // depends on this when it looks up the TibaActionUserControl.
            UserControl.ActionControlPanel.Children.Clear();
            var control = new TibaSetPriceUserControl();
            control.DataContext = new TibaSetPriceViewModel(_revenueControlClient, _revenueControlSettings, _ratesProcessor, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
            {
                BackCommandAction = () =>
                {
                    IsRCActionFormOpened = false;
                    IsRCMenuOpened = true;
                }
            };
            UserControl.ActionControlPanel.Children.Add(control);

            // The menu is hidden and the form shown only after the form is in the panel. Analytics
            // is recorded last.
            IsRCMenuOpened = false;
            IsRCActionFormOpened = true;
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.SetPrice);
        }, "Tiba Set Price");

        /// <summary>
        /// Same steps as set price, and this view model also receives the rates processor.
        /// </summary>
        public override ICommand SetLostTicketCommand => new ErrorHandlingDelegateCommand(() =>
        {
            UserControl.ActionControlPanel.Children.Clear();
            var control = new TibaSetLostTicketUserControl();
            control.DataContext = new TibaSetLostTicketViewModel(_revenueControlClient, _revenueControlSettings, _ratesProcessor, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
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
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.LostTicket);
        }, "Tiba Set Lost Ticket");

        public override ICommand ShowTicketInfoCommand => new ErrorHandlingDelegateCommand(() =>
        {
            UserControl.ActionControlPanel.Children.Clear();
            var control = new TibaShowTicketInfoUserControl();
            // Unlike set price and lost ticket, this view model is built without the rates
            // processor.
            control.DataContext = new TibaShowTicketInfoViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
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
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ShowTicket);
        }, "Tiba Show Ticket Info");

        public override ICommand ValidateTicketCommand => new ErrorHandlingDelegateCommand(() =>
        {
            UserControl.ActionControlPanel.Children.Clear();
            var control = new TibaValidateTicketUserControl();
            control.DataContext = new TibaValidateTicketViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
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
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ValidateTicket);
        }, "Tiba Validate Ticket");

        public override ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
        {
            UserControl.ActionControlPanel.Children.Clear();
            var control = new TibaActionUserControl();
            // The new TibaActionViewModel starts with an empty Actions list.
            control.DataContext = new TibaActionViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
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
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction);
        }, "Tiba Execute Action");

        /// <summary>
        /// Null-conditional steps make every missing piece yield false. A null UserControl, no
        /// TibaActionUserControl in the panel, or a DataContext of another type gives a null count,
        /// and null &gt; 0 is false. For example, if the base returns true and the panel holds an
        /// action control with 2 actions, the result is true; with 0 actions it is false.
        /// </summary>
        public override bool IsExecuteActionEnabled => base.IsExecuteActionEnabled && (UserControl?.ActionControlPanel.Children.OfType<TibaActionUserControl>().FirstOrDefault()?.DataContext as TibaActionViewModel)?.Actions.Count > 0;

        public override ICommand MonthlyPassCommand => new ErrorHandlingDelegateCommand(() =>
        {
            UserControl.ActionControlPanel.Children.Clear();
            var control = new TibaMonthliesListActionUserControl();
            control.DataContext = new TibaMonthliesListActionViewModel(_revenueControlClient, _revenueControlSettings, _analyticsTracker, _wpfNotifications, Logger, _autofillingDataPublisher)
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
            // This is the only form here that also passes an analytics event type,
            // RevenueControlMonthlyOpen, to TrackFormOpen.
            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.MonthlyOpen, AnalyticsEventType.RevenueControlMonthlyOpen);
        }, "Monthly Pass");
    }
}
