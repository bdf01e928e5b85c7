/*
 * Response types for ResolveParking commands: the action list, the raw content from an executed
 * action, and the gate status wrapped in a data object.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class ResolveParkingGetActionsResponse : Response
    {
        public List<ResolveParkingSpecificAction> Actions { get; set; }
    }

    public class ResolveParkingExecuteActionResponse : Response
    {
        public string ResponseContent { get; set; }
    }

    public class ResolveParkingGateStatusResponse : Response
    {
        public ResolveParkingGateStatusData Data { get; set; }
    }

    /// <summary>
    /// The gate status is kept as an unparsed string.
    /// </summary>
    public class ResolveParkingGateStatusData
    {
        public string Status { get; set; }
    }
}
