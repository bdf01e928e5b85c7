/*
 * Declares a factory that builds the agent's field, browser, timer, history and vendor dashboard
 * controls from model objects such as Field, Lot and Lane, so callers work against one contract
 * for every control they need. Field builders return IFieldsControl, a disposable control that can
 * report whether it is valid. The other builders return browser controls or concrete control
 * types.
 */
using System;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.View.Controls.Inex;
using Jalvorix.IxroNor.Agent.View.Controls.Mitte;
using Jalvorix.IxroNor.Agent.View.Controls.Parkchirp;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.View
{
    public interface IControlFactory
    {
        /// <summary>
        /// The field is built in the context of a lot, and the returned control is disposable, so
        /// whoever receives it owns its disposal.
        /// </summary>
        public IFieldsControl CreateFieldControl(Field field, Lot lot);
        public IFieldsControl CreateNotesFieldControl(Field field, bool isVendAllowed,
            bool isNotify, bool isLiveCall, bool isVended, bool isVendTimeoutEnabled);
        public IBrowserUserControl CreateIssueRulesFieldControl(string rules);
        public IFieldsControl CreatePowerAutomateSearchFieldControl(PowerAutomateIntegration powerAutomateIntegration);
        /// <summary>
        /// If omitted, the username and password are null and useCompositionControl is false.
        /// </summary>
        public IBrowserUserControl CreateBrowserUserControl(string url, string username = null, string password = null, bool useCompositionControl = false);

        /// <summary>
        /// If omitted, okSeconds is 20, warningSeconds is 40, startTime is null and tick is true.
        /// </summary>
        public TimerWidget CreateTimerWidget(TimerKind timerKind,
            int okSeconds = 20, int warningSeconds = 40, int? startTime = null, bool tick = true);

        /// <summary>
        /// The lot parameter defaults to null here and in CreateOcraUserControl, so implementations
        /// must handle a missing lot.
        /// </summary>
        public HistoryUserControl CreateHistoryUserControl(Lot lot = null);
        public CallCenterHistoryUserControl CreateCallCenterHistoryUserControl();
        public OcraUserControl CreateOcraUserControl(Lot lot = null);
        public MitteUserControl CreateMitteUserControl(Lot lot);
        public ParkchirpUserControl CreateParkchirpUserControl(Lot lot);
        public InexUserControl CreateInexUserControl(Lot lot, Lane lane);
        public VoiceBotTranscriptUserControl CreateVoiceBotUserControl(VoiceBotCallInfo voiceBotEvent);
        public NoodoeUserControl CreateNoodoeUserControl(Lot lot, DataAccess.INoodoeClient noodoeClient, Site noodoeSite);
        public IPParkingUserControl CreateIPParkingUserControl(Lot lot, Lane lane,
            DataAccess.IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings);
        public DashboardUserControl CreateDashboardUserControl(Lot lot, Lane lane, RevenueControlSettings revenueControlSettings);
        /// <summary>
        /// Both ParkingBase builders return the same control type, but the integration variant
        /// takes only a lot and no lane.
        /// </summary>
        public Controls.ParkingBase.ParkingBaseDashboardUserControl CreateParkingBaseDashboardUserControl(Lot lot, Lane lane);
        public Controls.ParkingBase.ParkingBaseDashboardUserControl CreateParkingBaseIntegrationDashboardUserControl(Lot lot);
    }

    /// <summary>
    /// Extending IDisposable makes every field control created through the factory something its
    /// holder must dispose.
    /// </summary>
    public interface IFieldsControl : IDisposable
    {
        public bool IsValid();
    }
}
