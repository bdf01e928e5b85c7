namespace Jalvorix.IxroNor.CC4All.Models.Enums;

/// <summary>
/// Aliases share the first four values, so ToString may return any name that shares a value.
/// </summary>
public enum HangUpResult
{
    Success,
    Error,
    CurrentCallNotFound,
    CurrentCallIsDifferent,

    // Names the clients and the agent use for results above
    Failure = Error,
    NoCallToHangUp = CurrentCallNotFound,
    NotFound = CurrentCallNotFound,
    CannotFindIncomingCall = CurrentCallNotFound,
    WrongCallToHangUp = CurrentCallIsDifferent,
    OtherCall = CurrentCallIsDifferent,
    Terminated = CurrentCallIsDifferent,
    NotMatchingIncomingCall = CurrentCallIsDifferent,

    // Results the agent's call services report themselves
    NoHangUp,
    /// <summary>
    /// NoHangUp is 4, so SessionHangUp is 5.
    /// </summary>
    SessionHangUp,
    ScenarioHangUp,
    ActionDone,
    HangupSipNoCallFound,
    NoContributor
}
