/*
 * Response types for ParkingBase commands, each carrying the raw response content as a string.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class ParkingBaseExecuteActionResponse : Response
    {
        public string ResponseContent { get; set; }
    }

    public class ParkingBaseShowTicketInfoResponse : Response
    {
        public string ResponseContent { get; set; }
    }
}
