/*
 * Presence held as two settable strings, availability and activity.
 */
namespace Jalvorix.IxroNor.CC4All.Models;

public interface IPresenceData
{
    string Availability { get; set; }
    string Activity { get; set; }
}
