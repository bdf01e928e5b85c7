/*
 * Monitoring modes valued 0 to 3, with None as the default 0.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum MonitorType
{
    None,
    Silent,
    Whisper,
    BargeIn
}
