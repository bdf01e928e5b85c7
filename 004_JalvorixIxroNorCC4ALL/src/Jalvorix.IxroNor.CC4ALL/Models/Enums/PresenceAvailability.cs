namespace Jalvorix.IxroNor.CC4All.Models.Enums;

/// <summary>
///     Agent availability levels.
///     These are fixed and set by Teams code so they
///     need to be converted to different enum that
///     maps to the CC4A availability states.
/// </summary>
public enum PresenceAvailability
{
    /// <summary>
    /// None is 0 and the rest ascend, so numeric comparison follows declaration order.
    /// </summary>
    None = 0,
    Online = 3000,
    IdleOnline = 4500,
    Busy = 6000,
    IdleBusy = 7500,
    DoNotDisturb = 9000,
    BeRightBack = 12000,
    Away = 15000,
    Offline = 18000
}
