/*
 * Builds analytics events for revenue-control screens and actions and hands them to
 * IAnalyticsTrackerService. Every event starts from OpenBaseData, which reads the current call at
 * the moment of tracking and adds the vendor name given to the constructor. TrackFormOpen then
 * adds the form's Name. TrackActionExecuted adds the form's ExecuteName and merges the non-null
 * public properties of an optional data object. The nested Form class is a fixed set of instances
 * that pairs each screen's form name with its action name, so callers pick a Form instead of
 * passing raw strings.
 */
using System.Collections.Generic;
using System.Reflection;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    /// <summary>
    /// The factory creates a new instance for each view model, so _vendorName is fixed for every
    /// event that instance sends.
    /// </summary>
    public class RevenueAnalyticsTracker
    {
        /// <summary>
        /// Sent as the Provider value on every event. It is a display label such as Tiba or Amano
        /// McGANN, not the lower-case key used to choose the vendor.
        /// </summary>
        private readonly string _vendorName;
        private readonly IAnalyticsTrackerService _analyticsTracker;
        /// <summary>
        /// Read on every event rather than once, so the caller, session and call ids match
        /// whichever call is current when tracking happens.
        /// </summary>
        private readonly ICallService _callService;

        public RevenueAnalyticsTracker(string vendorName, IAnalyticsTrackerService analyticsTracker, ICallService callService)
        {
            _vendorName = vendorName;
            _analyticsTracker = analyticsTracker;
            _callService = callService;
        }

        /// <summary>
        /// Reports that a form was opened; a null analyticsEvent falls back to RevenueControlOpen.
        /// form must not be null, because its Name is read directly.
        /// </summary>
        public void TrackFormOpen(Form form, AnalyticsEventType analyticsEvent = null)
        {
            var data = OpenBaseData();
            data["RCForm"] = form.Name;

            _analyticsTracker.TrackEvent(analyticsEvent ?? AnalyticsEventType.RevenueControlOpen, data);
        }

        /// <summary>
        /// Reports a completed action. For example, passing SetPrice with new { Price = 12.5m }
        /// gives RCActionType = rc_set_price plus Price = 12.5, next to the call fields and
        /// Provider.
        /// </summary>
        public void TrackActionExecuted(Form form, object data = null, AnalyticsEventType analyticsEvent = null)
        {
            var actionData = OpenBaseData();
            actionData["RCActionType"] = form.ExecuteName;

            // Merged after the base keys, so a data property named Provider, Caller_id,
            // Session_id, Call_id or RCActionType replaces the value set above.
            var dataDic = ObjectToDict(data);
            foreach (var key in dataDic.Keys)
            {
                actionData[key] = dataDic[key];
            }

            _analyticsTracker.TrackEvent(analyticsEvent ?? AnalyticsEventType.RevenueControlActionExecuted, actionData);
        }

        /// <summary>
        /// Turns an object's public properties into pairs keyed by property name, using reflection.
        /// A null object gives an empty dictionary, so TrackActionExecuted can loop over the result
        /// without a null check.
        /// </summary>
        private Dictionary<string, object> ObjectToDict(object data)
        {
            if (data == null)
                return new();

            var propertyInfos = new List<PropertyInfo>(data.GetType().GetProperties());

            var dictionary = new Dictionary<string, object>();
            foreach (var item in propertyInfos)
            {
                var value = item.GetValue(data, null);
                // A property whose value is null is left out, so the event omits that key instead
                // of sending null.
                if (value != null)
                    dictionary[item.Name] = value;
            }

            return dictionary;
        }

        /// <summary>
        /// Each screen is one static instance. Name goes into RCForm for open events, and
        /// ExecuteName goes into RCActionType for action events. The constructor is protected, so
        /// outside callers can only use these fields or a subclass.
        /// </summary>
        public class Form
        {
            public string Name { get; private set; }
            public string ExecuteName { get; private set; }

            protected Form(string name, string executeName)
            {
                Name = name;
                ExecuteName = executeName;
            }

            public static readonly Form ShowTicket = new Form("ShowTicketForm", "rc_show_ticket_search");
            public static readonly Form ValidateTicket = new Form("ValidateTicketForm", "rc_validate_ticket");
            public static readonly Form SetPrice = new Form("SetPriceForm", "rc_set_price");
            public static readonly Form VendGate = new Form("VendGateForm", "rc_vend_gate");
            public static readonly Form CloseGate = new Form("CloseGateForm", "rc_close_gate");
            public static readonly Form LostTicket = new Form("LostTicketForm", "rc_lost_ticket_set_price");
            public static readonly Form SwallowTicket = new Form("SwallowTicketForm", "rc_swallow_ticket");
            public static readonly Form EjectTicket = new Form("EjectTicketForm", "rc_eject_ticket");
            public static readonly Form ExecuteAction = new Form("ExecuteActionForm", "rc_exucute_action");


            public static readonly Form MonthlyOpen = new Form("MonthlyOpenForm", "rc_monthly_open");
            public static readonly Form MonthlyReset = new Form("MonthlyResetForm", "rc_reset_monthly");

            public static readonly Form ExActionResetPassBack = new Form("ExActionResetPassBackForm", "rc_ex_action_reset_pass_back");
            public static readonly Form ExActionUseCredential = new Form("ExActionUseCredentialForm", "rc_ex_action_use_credential");
            public static readonly Form ExActionDeviceStateDetail = new Form("ExActionDeviceStateDetailForm", "rc_ex_action_device_state_detail");
            public static readonly Form ExActionDeviceDetailBack = new Form("ExActionDeviceDetailBackForm", "rc_ex_action_device_detail_back");
            public static readonly Form ExActionGetImage = new Form("ExActionGetImageForm", "rc_ex_action_get_image");
            public static readonly Form ExActionCycleDeviceGate = new Form("ExActionCycleDeviceGateForm", "rc_ex_action_cycle_device_gate");
            public static readonly Form ExActionRecentHistory = new Form("ExActionRecentHistoryForm", "rc_ex_action_recent_history");

        }

        /// <summary>
        /// Shared starting point for both kinds of event. When there is no current call, call is
        /// null and the three call fields are stored with null values rather than left out.
        /// </summary>
        private Dictionary<string, object> OpenBaseData()
        {
            var call = _callService.CurrentCall;
            var data = new Dictionary<string, object>
            {
                { "Caller_id", call?.CallerUri },
                { "Session_id", call?.SessionId },
                { "Call_id", call?.ConversationKey },
                { "Provider", _vendorName },
            };
            // A new dictionary is made for each event, so callers can add keys without affecting
            // other events.
            return data;
        }
    }
}
