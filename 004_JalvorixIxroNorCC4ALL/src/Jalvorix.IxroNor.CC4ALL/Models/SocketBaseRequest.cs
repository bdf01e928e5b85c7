/*
 * Adds an operation name and an untyped RequestData to the inherited target and token.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class SocketBaseRequest : SocketTokenRequest
    {
        [LogAttribute]
        public string Operation { get; set; }
        public object RequestData { get; set; }
    }
}
