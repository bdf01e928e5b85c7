/*
 * Two shapes for iframe tabs: one uses the collection envelope and one uses the plain envelope
 * with an optional IFrameTabs sequence.
 */
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetLocationsIFramesResponse : CollectionResponse<LocationIFrameTab>
{
}

public class GetLocationIFramesResponse : Response
{
    public IEnumerable<LocationIFrameTab>? IFrameTabs { get; set; }
}
