/*
 * Its LoginData-typed Data hides the string Data of SocketResponseData, so code holding a base
 * reference reads the string member.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class LoginResponseData : SocketResponseData
    {
        [LogAttribute]
        public LoginData Data { get; set; }
    }
}
