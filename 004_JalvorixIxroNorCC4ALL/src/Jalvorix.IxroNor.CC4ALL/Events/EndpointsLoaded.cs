/*
 * Prism pub/sub event whose subscribers receive a list of EndpointData.
 */
using Prism.Events;
using System.Collections.Generic;
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.CC4All.Events
{
    public class EndpointsLoaded : PubSubEvent<List<EndpointData>>
    {

    }
}
