/*
 * Base type giving requests, responses and notifications one shared UniqueServiceCallId string.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class SocketServiceCallId
    {
        [LogAttribute]
        public string UniqueServiceCallId { get; set; }
    }
}
