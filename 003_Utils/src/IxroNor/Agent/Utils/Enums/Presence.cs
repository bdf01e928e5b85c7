/*
 * Lists the presence states and the status-note texts that go with them.
 */
namespace Jalvorix.IxroNor.Agent.Utils.Enums;

public enum Presence
{
    /// <summary>
    /// Being the first member, None is also default(Presence).
    /// </summary>
    None,
    Online, IdleOnline,
    Busy, IdleBusy, DoNotDisturb,
    BeRightBack,
    Away, Offline,
    Available, Simulate, UnAvailableOther
}

public static class PresenceNotes
{
    public const string OnlineAvailable = "Available";

    public const string BusyWrappingUp = "Wrapping up";
    public const string BusySimulate = "Simulate";
    public const string BusyInCallWith = "In call with";
}
