/*
 * Connects the agent to the softphone. StartAsync fetches SIP credentials from the call-center
 * client, builds the agent's SIP address and a view model, creates and initializes the softphone
 * window on the UI dispatcher, and then activates the agent status manager. ProcessCall takes
 * softphone state messages and keeps only those whose callee SIP contains the agent's address. It
 * republishes them as CallQueued, CallAccepted, CallRejected or CallTerminated events through the
 * event aggregator. Destroy deactivates the status manager and force-closes the window.
 * ProcessCall does nothing until StartAsync has stored the agent address.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Softphone.Messages;
using Jalvorix.IxroNor.Agent.Softphone.StatusManagement;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Softphone
{
    public class SoftphoneService : ISoftphoneService
    {
        private readonly IAuthenticationService _authService;
        private readonly ICallCenterLiteClient _callCenterLiteClient;
        private readonly ILogger<SoftphoneService> _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISoftphoneAgentStatusManager _agentStatusManager;

        /// <summary>
        /// Set only after the SIP data passes validation in StartAsync. While it is null,
        /// ProcessCall ignores every message.
        /// </summary>
        private string? _agentSip;
        /// <summary>
        /// Created on the UI thread in StartAsync. It stays null if start failed or never ran,
        /// which Destroy tolerates.
        /// </summary>
        private SoftphoneWindow? _softphoneWindow;

        public SoftphoneService(
            IAuthenticationService authService,
            ICallCenterLiteClient callCenterLiteClient, 
            ILogger<SoftphoneService> logger,
            IEventAggregator eventAggregator,
            ISoftphoneAgentStatusManager agentStatusManager
        )
        {
            _authService = authService;
            _callCenterLiteClient = callCenterLiteClient;
            _logger = logger;
            _eventAggregator = eventAggregator;
            _agentStatusManager = agentStatusManager;
        }

        /// <summary>
        /// Each failure path logs and returns early, so that call neither creates the window nor
        /// activates the status manager, and does not set _agentSip.
        /// </summary>
        public async Task StartAsync(CallCenterSettings settings)
        {
            var sipDataResponse = await _callCenterLiteClient.GetCallCenterLiteSipData();
            if (!sipDataResponse.IsSuccessStatusCode)
            {
                _logger.LogError("Failed to retrieve sip data for Softphone {ErrorMessage}.", sipDataResponse.ErrorMessage);
                return;
            }

            if (sipDataResponse.Data == null)
            {
                _logger.LogError("Failed to retrieve sip data for Softphone. Data is null." );
                return;
            }
            
            var sipData = sipDataResponse.Data;
            if (string.IsNullOrEmpty(sipData.UserName) || string.IsNullOrEmpty(sipData.Password) || string.IsNullOrEmpty(sipData.Realm))
            {
                // The password is logged only as asterisks of the same length, e.g. a 6-character
                // password appears as ******.
                _logger.LogError(
                    "Empty field in sip data for Softphone. UserName: '{UserName}', Password: '{Password}', Realm: '{Realm}'.",
                    sipData.UserName, new string('*', sipData.Password?.Length ?? 0), sipData.Realm
                );
                return;
            }

            // Forms user@realm, the address that ProcessCall looks for inside the callee SIP.
            _agentSip = $"{sipData.UserName}@{sipData.Realm}";

            var vm = new SoftphoneViewModel(this);
            vm.Source = settings.SoftPhoneAppUrl;

            // InvokeAsync with an async lambda yields an operation whose result is the lambda's
            // Task. The first await gets that Task and the second waits for the whole window
            // setup, including SIP initialization, to finish.
            await await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                _softphoneWindow = new SoftphoneWindow(vm, _eventAggregator, _authService, _logger);
                // The window is shown and immediately hidden so that it exists before SIP
                // initialization runs. It is shown again in Normal state once InitializeSipAsync
                // completes.
                _softphoneWindow.Show();
                _softphoneWindow.Hide();
                await _softphoneWindow.InitializeSipAsync(settings.SipServerWebRtcUrl, sipData);
                _softphoneWindow.WindowState = WindowState.Normal;
                _softphoneWindow.Show();
            });

            // Runs only after the window is up and SIP initialization has completed.
            await _agentStatusManager.Activate();
        }

        public async Task Destroy()
        {
            // Deactivation is awaited before the window closes. Invoke blocks until ForceClose has
            // run on the UI thread.
            await _agentStatusManager.Deactivate();
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _softphoneWindow?.ForceClose();
            });
        }

        public void ProcessCall(SoftphoneStateChangedMessage callData)
        {
            if (callData == null || callData.Session?.CalleeSip == null || _agentSip == null)
            {
                return;
            }
            
            _logger.LogDebug("Processing call data: {@CallData}.", callData);

            if (!Regex.IsMatch(callData.Session.CalleeSip, $@"(?<![^:<\s]){Regex.Escape(_agentSip)}(?![\w.-])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                _logger.LogDebug("Call processing skipped because it is for another agent.");
                return;
            }

            switch (callData.Value)
            {
                case SoftphoneState.IncomingCall:
                    _eventAggregator.GetEvent<CallQueued>().Publish(ToCallInfo(callData));
                    break;
                case SoftphoneState.InCall:
                    _eventAggregator.GetEvent<CallAccepted>().Publish(ToCallInfo(callData));
                    break;
                case SoftphoneState.Declined:
                    _eventAggregator.GetEvent<CallRejected>().Publish(ToCallInfo(callData));
                    break;
                case SoftphoneState.Terminated:
                    _eventAggregator.GetEvent<CallTerminated>().Publish(ToCallInfo(callData));
                    break;
                // Any other state is only logged and produces no event.
                default:
                    _logger.LogWarning("Unhandled action {@CallData}", callData);
                    return;
            }
        }

        /// <summary>
        /// StartDate falls back to the current UTC time when the session has no start time. The
        /// whole message is kept as OriginalSource.
        /// </summary>
        private CallInfo? ToCallInfo(SoftphoneStateChangedMessage callData) => new CallInfo()
        {
            SessionId = callData.Session?.Id, 
            CallCenterType = CCType.Softphone, 
            StartDate = callData.Session?.CallStartTime ?? DateTime.UtcNow, 
            CallerUri = callData.Session?.CallerSip, 
            CalleeUri = callData.Session?.CalleeSip, 
            CallId = callData.Session?.CallId, 
            MessageDate = DateTime.UtcNow,
            OriginalSource = callData
        };
    }
}
