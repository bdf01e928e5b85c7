using Jalvorix.IxroNor.CC4All.Models.Enums;

namespace Jalvorix.IxroNor.CC4All.Models;

/// <summary>
///     Fields of the anonymous object that is
///     send by the server when the call changes state.
/// </summary>
public interface ICallSession
{
    /// <summary>
    /// Getters only; consumers cannot change a session through this interface.
    /// </summary>
    string SessionId { get; }

    DateTime StartDate { get; }

    ConferenceStatusAction ConferenceAction { get; }

    string PrimaryAgentSip { get; }

    string TransferTargetUri { get; }

    string TransferSourceSip { get; }

    bool IsOutboundCall { get; }

    bool IsTeamsCampaignOutboundCall { get; }

    string CallerUri { get; }

    string CallerName { get; }

    string CallerSip { get; }

    string ConversationKey { get; }
}
