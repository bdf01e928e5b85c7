/*
 * Server notification that inherits UniqueServiceCallId. RequestData stays a raw string, and
 * TargetRooms can name several rooms beside the single Target.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class ServerNotification : SocketServiceCallId
    {
        [LogAttribute]
        public string Operation { get; set; }

        [LogAttribute]
        public string RequestData { get; set; }
        public string OriginSocketId { get; set; }
        public string Target { get; set; }
        public List<string> TargetRooms { get; set; }
    }
}
