/*
 * Response listing the available ParkingBase actions, each with its command and parameters.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class ParkingBaseGetActionsResponse : Response
    {
        public List<ParkingBaseSpecificAction> Actions { get; set; }
    }
}
