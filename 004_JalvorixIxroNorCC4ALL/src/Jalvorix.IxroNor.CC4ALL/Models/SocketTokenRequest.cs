/*
 * CompanyKey is read-only and returns Token, so the two always match.
 */
namespace Jalvorix.IxroNor.CC4All.Models
{
    public class SocketTokenRequest : SocketServiceCallId
    {
        public string Target { get; set; }
        public string Token { get; set; }
        public string CompanyKey => Token;
    }
}
