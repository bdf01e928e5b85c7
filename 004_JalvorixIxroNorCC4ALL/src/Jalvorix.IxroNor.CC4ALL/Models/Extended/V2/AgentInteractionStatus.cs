namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

//
// Summary:
//     This enumeration defines the list of possible status that signal the status of
//     an interaction for an agent.
public enum AgentInteractionStatus
{
    /// <summary>
    /// The negative values sit below Offering, which is 0. This makes
    /// default(AgentInteractionStatus) Offering, not Unknown. System.Text.Json writes enums as
    /// numbers by default, so existing values must not be renumbered.
    /// </summary>
    NotApplicable = -2,
    Unknown = -1,
    //
    // Summary:
    //     The interaction is being offered to the agent (waiting time).
    Offering = 0,
    //
    // Summary:
    //     The interaction is being handled by the agent.
    Active = 1,
    //
    // Summary:
    //     The interaction has been stopped.
    Terminated = 2,
    //
    // Summary:
    //     The interaction has been rejected, called quit or offering time was exceeded
    Rejected = 3,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer - here the first agent
    //     with the caller is the one in consult mode (agent sent message to primary agent)
    WarmTransferInviteSent = 4,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer - here the first agent
    //     with the caller is the one in consult mode (primary agent accepted invitation)
    WarmTransferInviteAccepted = 5,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer - here the first agent
    //     with the caller is the one in consult mode (primary agent rejected invitation)
    WarmTransferInviteRejected = 6,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer -here the first agent
    //     is the one in consult mode with the customer
    WarmTransferConsultingCaller = 7,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer -here the first agent
    //     is the one in consult mode with a second agent
    WarmTransferConsultingAgent = 8,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer -here the second/primary
    //     agent is the one that has been invited for the consult (this state is shown
    //     during the invitation)
    ReceivingWarmTransferInvitation = 9,
    //
    // Summary:
    //     The interaction is a consult, such as during warm transfer -here the second/primary
    //     agent is the one that has been invited for the consult (this state is shown
    //     when an invitation has been accepted)
    AcceptedWarmTransferInvitation = 10,
    //
    // Summary:
    //     The interaction is a warm transfer that was canceled by the agent that initiated
    //     it - here the first agent is the one receiving this status
    WarmCanceled = 11,
    //
    // Summary:
    //     The interaction is a warm transfer that was canceled by the second agent - here
    //     only the first agent is the one receiving this status
    WarmCanceledBySecondAgent = 12,
    //
    // Summary:
    //     When warm transferring, the second agent is unavailable/terminated during the
    //     consult - the first agent is switched back to caller automatically (once the
    //     caller state is reached)
    CalleeUnavailable = 13,
    //
    // Summary:
    //     The interaction has been paused
    Paused = 14,
    //
    // Summary:
    //     The interaction has been resumed
    Resumed = 15,
    //
    // Summary:
    //     The interaction has been parked
    Parked = 16,
    //
    // Summary:
    //     The monitoring process is starting
    MonitoringStarting = 17,
    //
    // Summary:
    //     Monitoring is currently active
    Monitoring = 18,
    //
    // Summary:
    //     Monitoring has ended.
    MonitoringEnded = 19,
    //
    // Summary:
    //     The request for callback has been registered
    CallbackRegistered = 20,
    //
    // Summary:
    //     There are additional agents being offered (simultaneous offering) - this status
    //     will be also present for the original agent
    SimultaneousOffering = 21,
    //
    // Summary:
    //     One of the agents is offered this interaction (simultaneous offering terminated)
    SimultaneousOfferingTerminated = 22,
    //
    // Summary:
    //     The caller has left without waiting for an agent (simultaneous offering terminated)
    SimultaneousOfferingCallerLeft = 23,
    //
    // Summary:
    //     One of the agents is not offered this interaction (simultaneous offering terminated)
    SimultaneousOfferingIgnored = 24,
    //
    // Summary:
    //     The Warm Transfer process is being handled in Conference Mode
    InitiatedWarmTransferConferenceMode = 25,
    //
    // Summary:
    //     The Warm Transfer process was accepted, and we are in Conference Mode entered
    //     (to exit, we need to drop all other participants but Caller and this Agent)
    EnteredConferenceModeForAcceptedWarmTransfer = 26,
    //
    // Summary:
    //     The Outbound call was accepted by agent and has begun ringing
    OutboundAcceptedByAgent = 27
}
