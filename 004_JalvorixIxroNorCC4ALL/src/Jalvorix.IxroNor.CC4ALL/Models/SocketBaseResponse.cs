/*
 * Defines socket reply shapes. SocketBaseResponse carries response data, an origin socket id and
 * an error as strings. SocketResponseData holds string Data, a numeric Result and validation
 * failures. SocketConnectionData gives the socket id and handshake address.
 */
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class SocketBaseResponse : SocketServiceCallId
    {
        [LogAttribute]
        public string ResponseData { get; set; }
        /// <summary>
        /// The only LogAttribute here given a level, Debug.
        /// </summary>
        [LogAttribute(LogEventLevel.Debug)]
        public string OriginSocketId { get; set; }
        [LogAttribute]
        public string Error { get; set; }
    }

    public class SocketResponseData
    {
        public string Data { get; set; }
        public int Result { get; set; }
        public ValidationFailure[] ValidationFailures { get; set; }
        public object Exception { get; set; }
        public object MultiLanguageExceptionKey { get; set; }
    }

    public class SocketConnectionData
    {
        public string SocketId { get; set; }
        public string HandshakeAddress { get; set; }
    }
}
