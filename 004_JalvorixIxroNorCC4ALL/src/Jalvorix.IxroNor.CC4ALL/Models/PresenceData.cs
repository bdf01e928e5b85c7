/*
 * Presence as two strings, availability and activity, exposed through IPresenceData.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class PresenceData : IPresenceData
    {
        [LogAttribute]
        public string Availability { get; set; }

        [LogAttribute]
        public string Activity { get; set; }
    }
}
