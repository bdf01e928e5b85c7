/*
 * Reply from an IPParking base command: the terminal host address and a message.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class IPParkingBaseCommandResponse
    {
        public string HostAddress { get; set; }
        public string Message { get; set; }
    }
}
