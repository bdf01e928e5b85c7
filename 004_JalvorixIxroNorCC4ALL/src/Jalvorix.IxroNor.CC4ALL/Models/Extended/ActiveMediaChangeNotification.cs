/*
 * Pairs a string change type with its ActiveMediaChanged payload; both are null until set.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    [LogFilterEnabled]
    public class ActiveMediaChangeNotification
    {
        [LogAttribute]
        public string ChangeType { get; set; }

        [LogAttribute]
        public ActiveMediaChanged ActiveMedia { get; set; }
    }
}
