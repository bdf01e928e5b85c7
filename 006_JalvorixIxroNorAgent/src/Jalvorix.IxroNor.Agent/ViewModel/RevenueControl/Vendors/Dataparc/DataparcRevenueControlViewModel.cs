/*
 * Supplies the Dataparc variant of the revenue control view model. Construction starts loading the
 * Dataparc lane record, and ExecuteActionCommand hands that same pending task to a new
 * DataparcActionViewModel, so the action form can await the lane rather than request it again. The
 * action form is placed in the action panel, and its Back action hides the form and reopens the
 * menu.
 */
using RestSharp;
using System;
using System.Threading.Tasks;
using System.Windows;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.RevControl.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Dataparc
{
    public class DataparcRevenueControlViewModel : BaseRevenueControlViewModel
    {
        /// <summary>
        /// Created once in the constructor. It yields null when the inputs are insufficient or the
        /// request fails, and it faults when the client settings deserialize to null.
        /// </summary>
        private Task<DataparkLane> _laneLoadTask { get; set; }

        public DataparcRevenueControlViewModel(IRevenueControlClient revenueControlClient,
            RevenueControlSettings revenueControlSettings, IRatesProcessor ratesProcessor,
            RevenueAnalyticsTracker analyticsTracker,
            IWpfNotificationsService wpfNotifications,
            Lot lot, Lane lane,
            ILogger logger
        )
            : base(revenueControlClient, revenueControlSettings, ratesProcessor, analyticsTracker, wpfNotifications, lot, logger)
        {
            _laneLoadTask = LoadDataparcLane(lot, lane);
        }

        public override System.Windows.Media.Imaging.BitmapImage VendorIcon =>
            new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/DataparcIcon.png"));

        /// <summary>
        /// Each read builds a new command. Running it clears the action panel before adding a fresh
        /// form, so any earlier form is discarded.
        /// </summary>
        public override System.Windows.Input.ICommand ExecuteActionCommand => new ErrorHandlingDelegateCommand(() =>
        {
            System.Windows.Controls.Panel actionControlPanel = this.UserControl.ActionControlPanel;

            actionControlPanel.Children.Clear();

            var childControl = new DataparcActionUserControl();
            var viewModel = new DataparcActionViewModel(this._revenueControlClient, this._revenueControlSettings,
                this._analyticsTracker, this._wpfNotifications, this._laneLoadTask, Logger);

            viewModel.BackCommandAction += () =>
            {
                IsRCActionFormOpened = false;
                IsRCMenuOpened = true;
            };

            childControl.DataContext = viewModel;
            actionControlPanel.Children.Add(childControl);

            // The menu and action-form flags are switched as a pair here, and switched back in the
            // opposite direction by BackCommandAction.
            IsRCMenuOpened = false;
            IsRCActionFormOpened = true;

            _analyticsTracker.TrackFormOpen(RevenueAnalyticsTracker.Form.ExecuteAction,
                null);
        }, "Dataparc Execute Action");

        private async Task<DataparkLane> LoadDataparcLane(Lot lot, Model.Lane lane)
        {
            // FacilityLaneCode must parse as a long; for example, "42" gives lane 42, while "A1"
            // logs a warning and yields null.
            if (lot == null || lane == null || lane.FacilityLaneCode == null || !long.TryParse(lane.FacilityLaneCode, out var laneId))
            {
                Logger.LogWarning("Not sufficient parameters to load dataparc lane.");
                return null;
            }
            var clientSettings = JsonConvert.DeserializeObject<DataparkClientSettings>(lot.RevenueClientSettings);
            if (clientSettings == null)
            {
                // Because this is an async method, the exception faults _laneLoadTask instead of
                // escaping the constructor.
                throw new Exception("Datapark client settings cannot be empty.");
            }
            // The gateway fields and CallId are copied straight from the lot and the settings.
            var laneResponse = await _revenueControlClient.GetDataparkLaneAsync(
                new GetDataparkLaneRequest()
                {
                    ServiceUrl = clientSettings.ServiceUrl,
                    LaneId = laneId,
                    IsBehindGateway = lot.RevenueControlBehindGateway,
                    RevenueControlGatewayId = lot.RevenueControlGatewayId,
                    RevenueControlReserveGatewayId = lot.RevenueControlReserveGatewayId,
                    CallId = _revenueControlSettings.CallId
                });
            if (laneResponse == null || !laneResponse.IsSuccessful)
            {
                Logger.LogWarning($"SetupRevenueControlLane failed. Response: {laneResponse?.Content}");
                return null;
            }
            // Yields null when either Data or its Lane is null.
            return laneResponse.Data?.Lane;
        }
    }
}
