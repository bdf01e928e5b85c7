/*
 * Adds a string Id and a numeric PresenceType to the inherited availability and activity.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class PresenceDto : PresenceData
    {
        public string Id { get; set; }

        [LogAttribute]
        public int PresenceType { get; set; }
    }
}
