/*
 * Turns call-session conference actions into Prism call events for one agent. ProcessCall may
 * first rewrite an omnichannel cold-transfer offer. Unless the check is disabled or the action is
 * a warm one, it then drops sessions whose primary agent is not the given sip. It dispatches what
 * remains through the _actions table to a handler. Handlers branch on whether the session is a
 * CallSessionExtendedV2 and on which party the sip belongs to. They publish through SendEvent,
 * which converts the session with ToCallInfo. CallCenterType is mutable state read by both the
 * rewrite step and ToCallInfo.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Extended.V2;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.CC4All.Helpers
{
    public class CallSessionHelper
    {
        /// <summary>
        /// Defaults to SERVICE. OMNICHANNEL turns on the cold-transfer rewrite in ProcessCall, and
        /// the value is copied into every CallInfo.
        /// </summary>
        public CCType CallCenterType { get; set; } = CCType.SERVICE;

        private readonly ILogger<CallSessionHelper> _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _time;
        /// <summary>
        /// Built once in the constructor. Several actions share a handler: AgentClosed, Terminated
        /// and both cold-transfer actions all publish CallTerminated.
        /// </summary>
        private readonly Dictionary<ConferenceStatusAction, Action<ICallSession, string>> _actions;

        public CallSessionHelper(ILogger<CallSessionHelper> logger, IEventAggregator eventAggregator, ITimeProvider time)
        {
            _logger = logger;
            _eventAggregator = eventAggregator;
            _time = time;

            _actions = new()
            {
                [ConferenceStatusAction.Offering] = OnOffering,
                [ConferenceStatusAction.WarmInviteSent] = OnWarmInviteSent,
                [ConferenceStatusAction.Accepted] = (cs, _) => OnCallAccepted(cs),
                [ConferenceStatusAction.WarmAccepted] = OnWarmAccepted,
                [ConferenceStatusAction.WarmInviteAccepted] = OnWarmInviteAccepted,
                [ConferenceStatusAction.Ignored] = (cs, _) => CallIgnored(cs),
                [ConferenceStatusAction.WarmCanceledBySecondAgent] = (cs, _) => CallIgnored(cs),
                [ConferenceStatusAction.WarmInviteRejected] = (cs, _) => CallIgnored(cs),
                [ConferenceStatusAction.AgentClosed] = (cs, _) => SendEvent<CallTerminated>(cs),
                [ConferenceStatusAction.Terminated] = (cs, _) => SendEvent<CallTerminated>(cs),
                [ConferenceStatusAction.OperatorColdTransferred] = (cs, _) => SendEvent<CallTerminated>(cs),
                [ConferenceStatusAction.AgentColdTransferred] = (cs, _) => SendEvent<CallTerminated>(cs),
                [ConferenceStatusAction.OnHold] = (cs, _) => SendEvent<CallHolded>(cs),
                [ConferenceStatusAction.Resumed] = OnResume,
                [ConferenceStatusAction.WarmCanceled] = (cs, _) => SendEvent<WarmCancelled>(cs),
                [ConferenceStatusAction.WarmSwitchToCaller] = (cs, _) => SendEvent<WarmSwitchToCaller>(cs),
                [ConferenceStatusAction.WarmSwitchToAgent] = (cs, _) => SendEvent<WarmSwitchToAgent>(cs)
            };
        }

        public void SendCallQueueUpdate(ICallSession callSession)
        {
            _eventAggregator.GetEvent<QueuesCallsChanged>().Publish(callSession);
        }

        public void ProcessCall(ICallSession callSession, string sip, bool checkAgent = true)
        {
            // The sip argument is compared against lower-cased SIP values throughout, so callers
            // must pass it already in lower case.
            _logger.LogDebug("Conference status action {@ConferenceAction} was received for agent {@AgentSip}",
                callSession.ConferenceAction, callSession.PrimaryAgentSip?.ToLower());

            if (CallCenterType == CCType.OMNICHANNEL)
            {
                // Runs before the agent filter and dispatch, so a rewritten action decides both.
                // Non-extended sessions become null here and are left alone.
                UpdateConferenceStatusAction(callSession as CallSessionExtended);
            }

            // WarmAccepted and WarmInviteSent skip the filter because their handlers compare sip
            // with the primary agent, transfer source and transfer target themselves. Every other
            // action reaches a handler only for the primary agent, unless checkAgent is false.
            bool isNeitherWarmAcceptedNorInviteSent = callSession.ConferenceAction != ConferenceStatusAction.WarmAccepted && callSession.ConferenceAction != ConferenceStatusAction.WarmInviteSent;
            if (checkAgent && isNeitherWarmAcceptedNorInviteSent)
            {
                // Check if the event is addressed to the agent
                if (sip != callSession.PrimaryAgentSip?.ToLower())
                {
                    _logger.LogDebug("Call processing skipped because it is for another agent");
                    return;
                }
            }

            // Actions missing from the table are only logged as a warning, and no event is
            // published.
            if (_actions.TryGetValue(callSession.ConferenceAction, out var action))
                action(callSession, sip);
            else
                UnhandledAction(callSession);
        }

        /// <summary>
        /// On offering, V2 sessions publish nothing except CallTerminated for a transferred call
        /// whose cold-transfer leave flag is set. Other sessions become CallQueued.
        /// </summary>
        private void OnOffering(ICallSession callSession, string sip)
        {
            if (callSession is CallSessionExtendedV2 callSessionExtendedV2)
            {
                if (callSessionExtendedV2.WasCallTransferred && callSessionExtendedV2.IsColdTransferLeave)
                {
                    SendEvent<CallTerminated>(callSession);
                }
                return;
            }
            SendEvent<CallQueued>(callSession);
        }

        private void OnWarmInviteSent(ICallSession callSession, string sip)
        {
            if (callSession is CallSessionExtendedV2)
            {
                SendEvent<CallQueued>(callSession);
                return;
            }

            // The two checks are independent. If the primary agent and the transfer target share
            // the same lower-cased SIP, both WarmInviteSent and CallQueued are published.
            if (sip == callSession.PrimaryAgentSip?.ToLower())
            {
                SendEvent<WarmInviteSent>(callSession);
            }

            if (sip != callSession.TransferTargetUri?.ToLower())
            {
                _logger.LogDebug("Warm transfer processing skipped because it is for another agent");
                return;
            }

            SendEvent<CallQueued>(callSession);
        }

        private void OnWarmInviteAccepted(ICallSession callSession, string sip)
        {
            if (callSession is CallSessionExtendedV2)
            {
                SendEvent<WarmInviteAccepted>(callSession);
                return;
            }

            // The action is still WarmInviteAccepted here, so for the primary agent OnWarmAccepted
            // publishes CallAccepted, WarmInviteAccepted and CallResumed.
            OnWarmAccepted(callSession, sip);
        }

        private void OnCallAccepted(ICallSession callSession)
        {
            if (IsOutboundCall(callSession))
            {
                return;
            }

            SendEvent<CallAccepted>(callSession);
            return;
        }

        private void OnWarmAccepted(ICallSession callSession, string sip)
        {
            if (IsOutboundCall(callSession))
            {
                return;
            }

            if (callSession is CallSessionExtendedV2)
            {
                return;
            }

            // Any sip other than the primary agent's ends in CallTerminated, so the transfer
            // source and any other party both drop the call.
            if (sip == callSession.PrimaryAgentSip?.ToLower())
            {
                SendEvent<CallAccepted>(callSession);
                // A plain WarmAccepted stops after CallAccepted. Only a delegated
                // WarmInviteAccepted adds the other two events.
                if (callSession.ConferenceAction != ConferenceStatusAction.WarmInviteAccepted) return;
                SendEvent<WarmInviteAccepted>(callSession);
                SendEvent<CallResumed>(callSession);
            }
            else if (sip == callSession.TransferSourceSip?.ToLower())
            {
                SendEvent<CallTerminated>(callSession);
            }
            else
            {
                // This is the operator who sent transfer request
                SendEvent<CallTerminated>(callSession);
            }
        }

        private void OnResume(ICallSession callSession, string sip)
        {
            // For V2 sessions, only a transferred call resumed by the primary agent becomes
            // CallAccepted. A non-transferred one is skipped, and any other sip gets
            // CallTerminated. Resumed passes the agent filter, so with checkAgent true only the
            // primary-agent branch is reached. Other sessions simply publish CallResumed.
            if (callSession is CallSessionExtendedV2 callSessionExtendedV2)
            {
                if (sip == callSession.PrimaryAgentSip?.ToLower())
                {
                    if (callSessionExtendedV2.WasCallTransferred)
                    {
                        SendEvent<CallAccepted>(callSession);
                        return;
                    }
                    _logger.LogDebug("Warm transfer processing skipped because it is for another agent");
                    return;
                }
                else if (sip == callSession.TransferSourceSip?.ToLower())
                {
                    SendEvent<CallTerminated>(callSession);
                    return;
                }
                else
                {
                    // This is the operator who sent transfer request
                    SendEvent<CallTerminated>(callSession);
                    return;
                }
            }
            SendEvent<CallResumed>(callSession);
        }

        private void CallIgnored(ICallSession callSession)
        {
            // Both rejection events are published for every ignored or rejected action, so
            // subscribers of each must tolerate the other case.
            SendEvent<CallRejected>(callSession);
            SendEvent<WarmInviteRejected>(callSession);
        }
        
        /// <summary>
        /// T needs a parameterless constructor for GetEvent and must carry ICallInfo. Each publish
        /// builds a fresh CallInfo.
        /// </summary>
        private void SendEvent<T>(ICallSession callSession) where T : PubSubEvent<ICallInfo>, new()
        {
            var callInfo = ToCallInfo(callSession);
            _eventAggregator.GetEvent<T>().Publish(callInfo);
        }

        private void UnhandledAction(ICallSession callSession)
        {
            _logger.LogWarning("Unhandled call session action {@CallSession}", callSession);
        }

        private bool IsOutboundCall(ICallSession callSession)
        {
            return callSession.IsTeamsCampaignOutboundCall || callSession.IsOutboundCall;
        }

        /// <summary>
        /// Mutates the session in place. An Offering session with a cold transfer in progress
        /// becomes AgentColdTransferred, which the table maps to CallTerminated instead of
        /// CallQueued.
        /// </summary>
        private void UpdateConferenceStatusAction(CallSessionExtended callSession)
        {
            // Temporary workaround to handle 'cold transfer'
            if (callSession != null
                && callSession.IsColdTransferInProgress
                && callSession.ConferenceAction == ConferenceStatusAction.Offering)
            {
                callSession.ConferenceAction = ConferenceStatusAction.AgentColdTransferred;
            }
        }

        private CallInfo ToCallInfo(ICallSession callSession)
        {
            var cs_v2 = callSession as CallSessionExtendedV2;
            var cs_v1 = callSession as CallSessionExtended;

            // Precedence is the V2 CallId, then the V1 ScenarioId when not null, then
            // ConversationKey.
            var callId = cs_v2?.CallId.ToString() ?? cs_v1?.ScenarioId ?? callSession.ConversationKey;

            // A StartDate of DateTime.MinValue counts as unset and becomes the current local time;
            // otherwise it is converted to local time. CallerUri falls back to CallerName, then
            // CallerSip, treating empty strings as missing, so an empty CallerUri with caller name
            // "Reception" yields "Reception". IsTransferred is false for any non-V2 session.
            return new CallInfo
            {
                CallCenterType = this.CallCenterType,
                SessionId = callSession.SessionId,
                StartDate = callSession.StartDate == DateTime.MinValue ? _time.Now.LocalDateTime : callSession.StartDate.ToLocalTime(),
                CallerUri = !string.IsNullOrEmpty(callSession.CallerUri) ? callSession.CallerUri : (!string.IsNullOrEmpty(callSession.CallerName) ? callSession.CallerName : callSession.CallerSip),
                CallerName = callSession.CallerName,
                CallId = callId,
                MessageDate = _time.Now.LocalDateTime,
                OriginalSource = callSession,
                IsTransferred = cs_v2?.WasCallTransferred == true
            };
        }
    }
}
